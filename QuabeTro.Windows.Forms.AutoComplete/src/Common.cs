/*
 * Holds the assembly's trace and designer names, and reads and writes string user settings under
 * one per-user registry key. GetUserSetting and SetUserSetting both go through the lazily opened
 * UserRegKey. Neither lets a registry failure escape: the error is traced when the switch's error
 * level is on, a failed read yields the caller's default, and a failed write is dropped.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Contains assembly-wide constants and methods.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)] 
	public sealed class Common
    {
		// Assembly-wide
		
		/// <summary>
		/// The name of the trace category.
		/// </summary>
		public const string TraceCategory = "AutoComplete";
		
		/// <summary>
		/// The name of the switch.
		/// </summary>
		public const string TraceSwitchName = TraceCategory;
		
		/// <summary>
		/// The name of the designer category.
		/// </summary>
		public const string DesignerCategory = "AutoComplete";

		internal const string DesignerAssemblyName = "QuabeTro.Windows.Forms.AutoComplete.Design, Version=1.0.7.0, Culture=neutral, PublicKeyToken=351c1e2b8552ee8a";
		internal const string DesignAssemblyPartialNameLowerCase = "quabetro.windows.forms.autocomplete.design";

		// Constants

		/// <summary>
		/// The name of the registry subkey where this component stores its settings
		/// in the user's profile.
		/// </summary>
		/// <remarks>
		/// The HKEY_CURRENT_USER\Software part is not included
		/// </remarks>
		public const string RegistrySubkeyName = "Software\\QuabeTro\\AutoComplete";

		// Fields
		
		private static RegistryKey m_UserRegKey;

		// Properties

		/// <summary>
		/// Gets the <see cref="AutoCompleteTraceSwitch"/> instance of the <see cref="TraceSwitch"/> class.
		/// </summary>
		/// <value>An instance of the <see cref="TraceSwitch"/> class.</value>
		public static TraceSwitch Switch {
			get {
				return AutoCompleteTraceSwitch.Switch;
			}
		}

		/// <summary>
		/// Gets a user setting from the Windows Registry.
		/// </summary>
		/// <param name="name">The name of the user setting.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The value of the user setting, if found; otherwise
		/// the default value.</returns>
		public static string GetUserSetting(string name, string defaultValue)
		{
			string ret;
			
			try {
				// When the value is missing, GetValue returns defaultValue itself;
				// StringType.FromObject then turns whatever the registry holds into a string.
				ret = StringType.FromObject(UserRegKey.GetValue(name, defaultValue));
			}
			catch (Exception ex)
			{
				// Any failure, such as a key that cannot be opened or a value that cannot be
				// converted, is only logged, and the caller gets defaultValue instead.
				if (Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
				ret = defaultValue;
			}

			return ret;

		}
		
		/// <summary>
		/// Sets a user setting in the Windows Registry.
		/// </summary>
		/// <param name="name">The name of the user setting.</param>
		/// <param name="value">The value.</param>
		public static void SetUserSetting(string name, string value)
		{
			try {
				// Without a value kind, SetValue stores the string under name, replacing any
				// earlier value.
				UserRegKey.SetValue(name, value);
			}
			catch (Exception ex)
			{
				if (Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}
		
		/// <summary>
		/// The key is opened on first use and kept for the life of the process. CreateSubKey
		/// creates the key when it is absent and opens it for writing, so reads and writes share
		/// this one handle.
		/// </summary>
		private static RegistryKey UserRegKey {
			get {
				if (m_UserRegKey == null) {
					m_UserRegKey = Registry.CurrentUser.CreateSubKey(RegistrySubkeyName);
				}
				return m_UserRegKey;
			}
		}

		/// <summary>
		/// Private because the class has only static members.
		/// </summary>
		private Common()
		{}
	}
}
