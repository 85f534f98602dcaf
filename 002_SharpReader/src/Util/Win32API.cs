using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SharpReader.Util {
	/// <summary>
	/// Provides access to some PInvoke methods in Win32 API
	/// </summary>
	public class Win32API {
		// messages specific to the ListView control
		public const int
			LVM_FIRST			= 0x1000,
			LVM_SETITEMSTATE    = (LVM_FIRST + 43),
			LVM_GETITEM			= (LVM_FIRST + 5),
			LVM_SETITEM			= (LVM_FIRST + 6),
			LVM_SUBITEMHITTEST  = LVM_FIRST + 57;

		/// <summary>
		/// Handles calls to user32.SendMessage
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

		/// <summary>
		/// Handles calls to user32.PostMessage
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int PostMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

		/// <summary>
		/// The user32.SendMessage for variatns that require a ref parameter.
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref LV_ITEM        lParam);
		// SetFocus
		
		/// <summary>
		/// For finding next/previous elements.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr GetWindow(IntPtr hWnd, IntPtr wCmd);
		/// <summary>
		/// Win32 handle of the window that gets keyboard input; returns the handle of the window
		/// that had focus before.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);
		/// <summary>
		/// Returns the handle of the window on this thread's queue that has keyboard focus, or zero
		/// if none does.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr GetFocus();

		/// <summary>
		/// The user32.SendMessage for variatns that require a ref parameter.
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref LV_HITTESTINFO lParam);
		/// <summary>
		/// Overload for WM_COPYDATA; the receiver reads the buffer that lpData points to only
		/// during the call, so the sender must keep it alive until SendMessage returns.
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref COPYDATASTRUCT lParam);
		/// <summary>
		/// Sent when the session is ending; a window that answers zero asks Windows not to end the
		/// session.
		/// </summary>
		public const int WM_QUERYENDSESSION = 0x11;

		/// <summary>
		/// EM_SETSEL is an edit control message; SB_LINEUP and SB_LINEDOWN go in the low word of
		/// wParam for WM_VSCROLL.
		/// </summary>
		public const int WM_KEYDOWN	= 0x0100,
			WM_KEYUP	= 0x0101,
			WM_VSCROLL  = 0x0115,
			SB_LINEUP   = 0,
			SB_LINEDOWN = 1,
			EM_SETSEL	= 0x00b1;

		/// <summary>
		/// Handles calls to sensapi.IsNetworkAlive
		/// </summary>
		[DllImport ("sensapi.dll")]
		public static extern bool IsNetworkAlive(out int flags);

		/// <summary>
		/// Handles calls to wininet.dll InternetGetConnectedState
		/// </summary>
		[ DllImport ( "wininet.dll" ) ]
		public static extern bool InternetGetConnectedState ( out int flags, int reserved ) ;

		/// <summary>
		/// Handles calls to user32.SetForegroundWindow
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Show command that restores a minimized window.
		/// </summary>
		public const int SW_RESTORE = 9;
		
		/// <summary>
		/// Handles calls to user32.ShowWindow
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
		
		/// <summary>
		/// Handles calls to user32.IsIconic
		/// </summary>
		[DllImport ("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool IsIconic(IntPtr hWnd);
	
		/// <summary>
		/// Private so the class is only used through its static members.
		/// </summary>
		private Win32API() {
		}
	
		/// <summary>
		/// LVIS_ values are bits for LV_ITEM.state and stateMask with LVM_SETITEMSTATE, so they
		/// combine with OR.
		/// </summary>
		public const int
		   LVIS_FOCUSED	   = 0x0001,
		   LVIS_SELECTED	 = 0x0002,
	
		   WM_LBUTTONDOWN	= 0x0201,
		   WM_LBUTTONUP	  = 0x0202,
		   WM_LBUTTONDBLCLK  = 0x0203,
		   WM_RBUTTONDOWN	= 0x0204,
		   WM_RBUTTONUP	  = 0x0205,
		   WM_RBUTTONDBLCLK  = 0x0206,
		   WM_MBUTTONDOWN	= 0x0207,
		   WM_MBUTTONUP	  = 0x0208,
		   WM_MBUTTONDBLCLK  = 0x0209,
			
		   WM_COPYDATA = 0x4a,

		   WM_MOUSEWHEEL   = 0x020a,

		   //SysMenu Commands  for WinProc	
		   SC_RESTORE	  = 0xF120,
		   WM_SYSCOMMAND   = 0x0112;
	
		/// <summary>
		/// Sets the indent of one row in image widths; only iIndent is applied because the mask
		/// names LVIF_INDENT alone.
		/// </summary>
		public static void SetListViewItemIndent (ListView listView, int itemIndex, int level) {
			LV_ITEM item = new LV_ITEM();

			item.iItem = itemIndex;
			item.iIndent = level;
			item.mask = ListViewItemFlags.LVIF_INDENT;

			// The handle is read first, so the list view's native window is created here if it did
			// not exist yet.
			SendMessage(listView.Handle, LVM_SETITEM, 0, ref item);
		}

		/// <summary>
		/// Returns 0 when the call fails, since iIndent starts at zero and is left unchanged.
		/// </summary>
		public static int GetListViewItemIndent (ListView listView, int itemIndex) {
			LV_ITEM item = new LV_ITEM();
			item.iItem = itemIndex;
			item.mask = ListViewItemFlags.LVIF_INDENT;

			SendMessage(listView.Handle, LVM_GETITEM, 0, ref item);
			return item.iIndent;
		}
	}
}
