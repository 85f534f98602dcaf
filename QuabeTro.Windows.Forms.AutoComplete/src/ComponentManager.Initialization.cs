using System;
using System.Diagnostics;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	internal sealed partial class ComponentManager
	{
		/// <summary>
		/// Hands the edit control and the string list to the <see cref="Interop.AutoCompleteClass"/>
		/// object, then applies the options and the enabled state.
		/// </summary>
		/// <returns><b>true</b> on success, otherwise <b>false</b>.</returns>
		private bool InitializeAutoCompleteObject()
		{
			_InitializingAutoCompleteObject = true;
			try {
				IntPtr hwnd = _Wrapper.GetEditControlHandle();
				if (hwnd == IntPtr.Zero) {
					return false;
				}

				_AutoCompleteObject.Init(hwnd, _AutoCompleteList, null, null);
				_AutoCompleteObject.SetOptions(_Options);
				_AutoCompleteObject.Enable(Convert.ToInt32(_Enabled));
				_AutoCompleteObjectInitalized = true;
				return true;
			}
			catch (Exception ex) {
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
				return false;
			}
			finally {
				_InitializingAutoCompleteObject = false;
			}
		}
	}
}
