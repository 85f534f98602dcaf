using System.IO;

using log4net.Appender;

using SharpReader.Settings;

namespace SharpReader.Log {
	/// <summary>
	/// Logs to a file under our application settings directory
	/// </summary>
	public class RollingFileAppenderEx : RollingFileAppender {
		/// <summary>
		/// Do appdata path on the fly
		/// </summary>
		public override string File {
			get { return base.File; }
			// Relative names are resolved under the application data folder; Path.Combine keeps an
			// absolute name as it is.
			set { base.File = Path.GetFullPath(Path.Combine(AppSettings.APP_DATA_PATH, value));}
		}
	}
}
