using System;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Window helpers.
	/// </summary>
	internal sealed class Win32
	{
		private Win32()
		{}

		/// <summary>
		/// Gets the handle of the edit control of a control: a ComboBox hands its text
		/// features on to its own edit part, so its own handle is returned; for other
		/// controls (a ListView or TreeView editing a label), the visible TextBox inside it,
		/// or <see cref="IntPtr.Zero"/> if there is none.
		/// </summary>
		internal static IntPtr GetEditCtlHwnd(IntPtr hwnd)
		{
			Control control = Control.FromHandle(hwnd);
			if (control is ComboBox) {
				return hwnd;
			}
			TextBox edit = FindEditControl(control);
			if (edit == null) {
				return IntPtr.Zero;
			}
			return edit.Handle;
		}

		private static TextBox FindEditControl(Control control)
		{
			if (control == null) {
				return null;
			}
			foreach (Control child in control.Controls) {
				if (child is TextBox && child.Visible) {
					return (TextBox)child;
				}
				TextBox edit = FindEditControl(child);
				if (edit != null) {
					return edit;
				}
			}
			return null;
		}
	}
}
