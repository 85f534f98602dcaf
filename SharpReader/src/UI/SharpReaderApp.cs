using System;
using System.Diagnostics;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.Util;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace SharpReader.UI {
	/// <summary>
	/// The program: starts the main window, or hands a URL given on the command line to the
	/// window of an instance that is already running.
	/// </summary>
	public class SharpReaderApp {
		[STAThread]
		static void Main(string[] args) {
			if (args.Length > 0 && SendToRunningInstance(args[0]))
				return;
			SharpReaderForm form = CreateMainForm();
			// sent once the window has loaded, so that Load's selection of the root does not drop the feed
			if (args.Length > 0)
				form.Load += delegate { SendUrl(form.Handle, args[0]); };
			Application.Run(form);
		}

		/// <summary>
		/// Start-up up to the main window: logging, the exception dialog, the settings.
		/// </summary>
		public static SharpReaderForm CreateMainForm() {
			string exeDir = Path.GetDirectoryName(typeof(SharpReaderApp).Assembly.Location);
			XmlConfigurator.Configure(new FileInfo(Path.Combine(exeDir, "log4net.config")));
			SharpReaderForm form = new SharpReaderForm(AppSettings.Load());
			Application.ThreadException += new ThreadExceptionEventHandler(form.OnThreadException);
			return form;
		}

		private static bool SendToRunningInstance(string url) {
			Process current = Process.GetCurrentProcess();
			foreach (Process process in Process.GetProcessesByName(current.ProcessName)) {
				if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero) {
					SendUrl(process.MainWindowHandle, url);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sends the URL by WM_COPYDATA as the window reads it: UTF-16 with a terminating null.
		/// </summary>
		private static void SendUrl(IntPtr window, string url) {
			COPYDATASTRUCT data = new COPYDATASTRUCT();
			data.cbData = (url.Length + 1) * 2;
			data.lpData = Marshal.StringToHGlobalUni(url);
			try {
				Win32API.SendMessage(window, Win32API.WM_COPYDATA, 0, ref data);
			} finally {
				Marshal.FreeHGlobal(data.lpData);
			}
		}
	}
}
