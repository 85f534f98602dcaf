/*
 * Supplies loggers to the program: GetLogger asks log4net for one and, only when that throws
 * PlatformNotSupportedException, builds a LogWrapper that writes to a text file instead. Every
 * LogWrapper instance shares one static StreamWriter, opened by the first constructor and closed
 * by the finalizer that brings the instance count to zero, with _countLock guarding both the count
 * and the writer's creation. Each level method, whether plain, with an exception or with a format,
 * ends in the private Log, which writes one tab-separated line of time, level, type name and
 * message. No level is ever filtered out.
 */
using System;
using System.IO;
using log4net;
using log4net.Core;

namespace SharpReader.Log {
	/// <summary>
	/// We can't use Log4Net because it requires Reflection permissions
	/// </summary>
	public class LogWrapper : ILog, ILoggerWrapper {

		/// <summary>
		/// Shared by all instances; null before the first instance is built and again after the
		/// last one is finalized.
		/// </summary>
		static private StreamWriter _logWriter = null;
		/// <summary>
		/// Number of live instances, which tells the finalizer when to close the shared writer.
		/// </summary>
		static private int _loggerCount = 0;
		/// <summary>
		/// Guards the count together with the null check and creation of the writer, so two
		/// constructors running at once cannot each open the file.
		/// </summary>
		static private readonly object _countLock = new object();
		private string _typeName;

		/// <summary>
		/// Falls back to a plain file logger when log4net throws PlatformNotSupportedException.
		/// </summary>
		public static ILog GetLogger(Type type) {
			try {
				// Any exception other than PlatformNotSupportedException passes on to the caller.
				return LogManager.GetLogger(type);
			} catch (System.PlatformNotSupportedException) {
				return new LogWrapper(type);
			}
		}


		public LogWrapper(Type type) {
			// Only the short type name, without its namespace, appears in each line, for example
			// "AsyncWebRequest".
			_typeName = type.Name;
			
			lock (_countLock) {
				if (_logWriter == null) {
					// All instances share one file in the current directory, which is recreated on
					// first use.
					_logWriter = File.CreateText("SharpReader.log");
					_logWriter.AutoFlush = true;
				}
				// Counted even when the writer already existed, so each instance is matched by
				// exactly one decrement in its finalizer.
				_loggerCount++;
			}
		}

		/// <summary>
		/// The shared file is closed only when the last instance is finalized, which happens in no
		/// fixed order; the next new instance then opens it again.
		/// </summary>
		~LogWrapper() {
			lock (_countLock) {
				_loggerCount--;
				if (_loggerCount == 0) {
					_logWriter.Close();
					_logWriter = null;
				}
			}
		}


		private void Log(string level, object message) {
			// The lock serializes lines coming from several threads onto the one writer.
			lock (_logWriter) {
				// A line reads as time of day (no date, in the current culture's long time
				// format), level, type name and message, separated by tabs.
				_logWriter.WriteLine(DateTime.Now.ToLongTimeString() + "\t" +
					level + "\t" + _typeName + "\t" + message.ToString());
			}
		}

		private void Log(string level, object message, Exception t) {
			// The exception's full text, including its stack trace, follows the message on a new
			// line within the same entry.
			Log(level, message.ToString() + "\n" + t.ToString());
		}

		#region ILog implementation

		public void Debug(object message) {
			Log("DEBUG", message);
		}

		public void Debug(object message, Exception t) {
			Log("DEBUG", message, t);
		}

		public void Info(object message) {
			Log("INFO", message);
		}

		public void Info(object message, Exception t) {
			Log("INFO", message, t);
		}

		public void Warn(object message) {
			Log("WARN", message);
		}

		public void Warn(object message, Exception t) {
			Log("WARN", message, t);
		}

		public void Error(object message) {
			Log("ERROR", message);
		}

		public void Error(object message, Exception t) {
			Log("ERROR", message, t);
		}

		public void Fatal(object message) {
			Log("FATAL", message);
		}

		public void Fatal(object message, Exception t) {
			Log("FATAL", message, t);
		}

		/// <summary>
		/// These methods format the message before logging it, so an exception thrown by
		/// string.Format reaches the caller rather than being logged.
		/// </summary>
		public void DebugFormat(string format, params object[] args) { Log("DEBUG", string.Format(format, args)); }
		public void DebugFormat(string format, object arg0) { Log("DEBUG", string.Format(format, arg0)); }
		public void DebugFormat(string format, object arg0, object arg1) { Log("DEBUG", string.Format(format, arg0, arg1)); }
		public void DebugFormat(string format, object arg0, object arg1, object arg2) { Log("DEBUG", string.Format(format, arg0, arg1, arg2)); }
		public void DebugFormat(IFormatProvider provider, string format, params object[] args) { Log("DEBUG", string.Format(provider, format, args)); }
		public void InfoFormat(string format, params object[] args) { Log("INFO", string.Format(format, args)); }
		public void InfoFormat(string format, object arg0) { Log("INFO", string.Format(format, arg0)); }
		public void InfoFormat(string format, object arg0, object arg1) { Log("INFO", string.Format(format, arg0, arg1)); }
		public void InfoFormat(string format, object arg0, object arg1, object arg2) { Log("INFO", string.Format(format, arg0, arg1, arg2)); }
		public void InfoFormat(IFormatProvider provider, string format, params object[] args) { Log("INFO", string.Format(provider, format, args)); }
		public void WarnFormat(string format, params object[] args) { Log("WARN", string.Format(format, args)); }
		public void WarnFormat(string format, object arg0) { Log("WARN", string.Format(format, arg0)); }
		public void WarnFormat(string format, object arg0, object arg1) { Log("WARN", string.Format(format, arg0, arg1)); }
		public void WarnFormat(string format, object arg0, object arg1, object arg2) { Log("WARN", string.Format(format, arg0, arg1, arg2)); }
		public void WarnFormat(IFormatProvider provider, string format, params object[] args) { Log("WARN", string.Format(provider, format, args)); }
		public void ErrorFormat(string format, params object[] args) { Log("ERROR", string.Format(format, args)); }
		public void ErrorFormat(string format, object arg0) { Log("ERROR", string.Format(format, arg0)); }
		public void ErrorFormat(string format, object arg0, object arg1) { Log("ERROR", string.Format(format, arg0, arg1)); }
		public void ErrorFormat(string format, object arg0, object arg1, object arg2) { Log("ERROR", string.Format(format, arg0, arg1, arg2)); }
		public void ErrorFormat(IFormatProvider provider, string format, params object[] args) { Log("ERROR", string.Format(provider, format, args)); }
		public void FatalFormat(string format, params object[] args) { Log("FATAL", string.Format(format, args)); }
		public void FatalFormat(string format, object arg0) { Log("FATAL", string.Format(format, arg0)); }
		public void FatalFormat(string format, object arg0, object arg1) { Log("FATAL", string.Format(format, arg0, arg1)); }
		public void FatalFormat(string format, object arg0, object arg1, object arg2) { Log("FATAL", string.Format(format, arg0, arg1, arg2)); }
		public void FatalFormat(IFormatProvider provider, string format, params object[] args) { Log("FATAL", string.Format(provider, format, args)); }

		/// <summary>
		/// Every level reports enabled, so code guarded by these checks always builds and writes
		/// its messages.
		/// </summary>
		public bool IsDebugEnabled {
			get { return true; }
		}

		public bool IsInfoEnabled {
			get { return true; }
		}

		public bool IsWarnEnabled {
			get { return true; }
		}

		public bool IsErrorEnabled {
			get { return true; }
		}

		public bool IsFatalEnabled {
			get { return true; }
		}

		#endregion

		#region ILoggerWrapper implementation

		/// <summary>
		/// No log4net logger stands behind this wrapper, so this returns null.
		/// </summary>
		public ILogger Logger {
			get { return null; }
		}

		#endregion

	} // LogWrapper class
}
