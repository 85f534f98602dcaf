// Stand-in for the desktop shell's "open this URL or mailto link" (ShellExecute), which
// Process.Start(url) reaches on Windows and which this Mono cannot run: it starts the opener
// program xdg-open found on PATH (stubs/opener/xdg-open records what it is asked to open).
using System.Diagnostics;

namespace SharpReader.Util {
	public class ShellOpener {
		public static void Open(string url) {
			ProcessStartInfo info = new ProcessStartInfo("xdg-open", "\"" + url.Replace("\"", "%22") + "\"");
			info.UseShellExecute = false;
			Process.Start(info);
		}
	}
}
