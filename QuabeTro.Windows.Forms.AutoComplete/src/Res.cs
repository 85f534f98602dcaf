/*
 * Maps message keys to English text and fills in placeholders on request. The table is built once
 * by the static constructor and only read afterwards, and GetString is the only way to reach it.
 */
using System;
using System.Collections;
using System.Globalization;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// The assembly's message strings.
	/// </summary>
	internal sealed class Res
	{
		/// <summary>
		/// Keys are message names and values are format strings using {0} and {1} placeholders.
		/// </summary>
		private static readonly Hashtable _Strings = new Hashtable();

		static Res()
		{
			_Strings["Err_WrapperFactoryAlreadyRegistered"] = "The component wrapper factory is already registered.";
			_Strings["Err_NoComponentWrapperFactory"] = "No component wrapper factory can wrap a component of type {0}.";
			_Strings["Err_ComponentWrapperFactoryReturnedNull"] = "The component wrapper factory {0} returned no wrapper for a component of type {1}.";
			_Strings["Err_NoRTCustomStringSource"] = "At run time, the string source can be replaced only when the current one is an IStringSource.";
			_Strings["Err_NoRTIStringSource"] = "At run time, the current and the new string source must both be an IStringSource.";
			_Strings["Err_InvalidDataSource"] = "The data source must be an IList, an IListSource or a DataSet.";
			_Strings["Err_DataMemberNotFound"] = "The data member {0} is not a property of {1}.";
			_Strings["Err_NoDesignAssembly"] = "The AutoComplete design assembly was not found. Install it in {0} to edit AutoComplete properties at design time.";
		}

		private Res()
		{}

		public static string GetString(string name, params object[] args)
		{
			string format = (string)_Strings[name];
			// An unknown key comes back as itself, so a misspelt key shows its own name instead of
			// throwing.
			if (format == null) {
				return name;
			}
			// Without arguments the text is returned exactly as stored, braces included. With
			// arguments, Err_DataMemberNotFound given "Name" and "Feed" yields "The data member
			// Name is not a property of Feed."
			if (args == null || args.Length == 0) {
				return format;
			}
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
