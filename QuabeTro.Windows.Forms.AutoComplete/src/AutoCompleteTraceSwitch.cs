/*
 * Provides one lazily created, process-wide trace switch for the assembly, named and described by
 * constants in Common; Common.Switch hands it out.
 */
using System.Diagnostics;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Specifies the <see cref="TraceSwitch"/> that is used by this assembly.
	/// </summary>
	sealed class AutoCompleteTraceSwitch : TraceSwitch
	{
		private AutoCompleteTraceSwitch() 
			: base(Common.TraceSwitchName, Common.TraceCategory)
		{}
		
		public static AutoCompleteTraceSwitch Switch {
			get {
				// The outer test skips the lock once the switch exists, and the inner test keeps
				// two threads that both saw null from building two switches.
				if (_Instance == null) {
					lock (typeof(AutoCompleteTraceSwitch)) {
						if (_Instance == null) {
							_Instance = new AutoCompleteTraceSwitch();
						}
					}
				}
				return _Instance;
			}
		}

		private static AutoCompleteTraceSwitch _Instance;
	}
}
