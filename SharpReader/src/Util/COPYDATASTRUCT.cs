using System;
using System.Runtime.InteropServices;

namespace SharpReader.Util {
	/// <summary>
	/// Data passed with a WM_COPYDATA message.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct COPYDATASTRUCT {
		/// <summary>
		/// Any value the sender picks; cbData is the length in bytes of the buffer at lpData.
		/// </summary>
		public IntPtr dwData;
		public int cbData;
		public IntPtr lpData;
	}
}
