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
		/// Stands in for user32.SendMessage, which Mono lacks: the message goes to the window
		/// procedure of the control of this process that has the handle; 0 when there is none.
		/// </summary>
		public static int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam) {
			return Deliver(hWnd, wMsg, new IntPtr(wParam), new IntPtr(lParam));
		}

		private static int Deliver(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam) {
			Control control = Control.FromHandle(hWnd);
			if (control == null) return 0;
			Message m = Message.Create(hWnd, wMsg, wParam, lParam);
			control.WindowTarget.OnMessage(ref m);
			return m.Result.ToInt32();
		}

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
		public static IntPtr GetWindow(IntPtr hWnd, IntPtr wCmd) {
			// stand-in: only GW_CHILD (5), the first child control
			Control control = Control.FromHandle(hWnd);
			return wCmd.ToInt32() == 5 && control != null && control.Controls.Count > 0 ? control.Controls[0].Handle : IntPtr.Zero;
		}
		/// <summary>
		/// Win32 handle of the window that gets keyboard input; returns the handle of the window
		/// that had focus before.
		/// </summary>
		public static IntPtr SetFocus(IntPtr hWnd) {
			IntPtr previous = GetFocus();
			Control control = Control.FromHandle(hWnd);
			if (control != null) control.Focus();
			return previous;
		}
		/// <summary>
		/// Returns the handle of the window on this thread's queue that has keyboard focus, or zero
		/// if none does.
		/// </summary>
		public static IntPtr GetFocus() {
			foreach (Form form in Application.OpenForms) {
				Control control = form;
				while (control.ContainsFocus && !control.Focused) {
					Control child = null;
					foreach (Control c in control.Controls)
						if (c.ContainsFocus) child = c;
					if (child == null) break;
					control = child;
				}
				if (control.Focused) return control.Handle;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Stands in for user32.SendMessage with LVM_SUBITEMHITTEST: the list view's own hit test.
		/// </summary>
		internal static int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref LV_HITTESTINFO lParam) {
			ListView listView = Control.FromHandle(hWnd) as ListView;
			ListViewHitTestInfo hit = listView == null || wMsg != LVM_SUBITEMHITTEST ? null : listView.HitTest(lParam.pt.x, lParam.pt.y);
			if (hit == null || hit.Item == null) {
				lParam.flags = ListViewHitTestFlags.LVHT_NOWHERE;
				return lParam.iItem = -1;
			}
			lParam.flags = hit.Location == ListViewHitTestLocations.StateImage ? ListViewHitTestFlags.LVHT_ONITEMSTATEICON
				: hit.Location == ListViewHitTestLocations.Image ? ListViewHitTestFlags.LVHT_ONITEMICON : ListViewHitTestFlags.LVHT_ONITEMLABEL;
			lParam.iSubItem = hit.SubItem == null ? 0 : hit.Item.SubItems.IndexOf(hit.SubItem);
			return lParam.iItem = hit.Item.Index;
		}
		/// <summary>
		/// Overload for WM_COPYDATA; the receiver reads the buffer that lpData points to only
		/// during the call, so the sender must keep it alive until SendMessage returns.
		/// </summary>
		internal static int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref COPYDATASTRUCT lParam) {
			// stand-in: delivered within this process only
			IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
			try {
				Marshal.StructureToPtr(lParam, data, false);
				return Deliver(hWnd, wMsg, new IntPtr(wParam), data);
			} finally {
				Marshal.FreeHGlobal(data);
			}
		}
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
		/// Stands in for wininet.dll InternetGetConnectedState, which Mono lacks: the framework
		/// tells whether a network connection is available; flags is always 0.
		/// </summary>
		public static bool InternetGetConnectedState ( out int flags, int reserved ) {
			flags = 0;
			return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
		}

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
		/// Sets the indent of one row in image widths (the framework's ListViewItem.IndentCount).
		/// </summary>
		public static void SetListViewItemIndent (ListView listView, int itemIndex, int level) {
			listView.Items[itemIndex].IndentCount = level;
		}

		/// <summary>
		/// The indent of one row in image widths (the framework's ListViewItem.IndentCount).
		/// </summary>
		public static int GetListViewItemIndent (ListView listView, int itemIndex) {
			return listView.Items[itemIndex].IndentCount;
		}
	}
}
