/*
 * Converts AutoOpenLinkEnum values to and from the strings shown in a property grid drop-down.
 * Display text and parsing both use the same four phrases, so a value shown by ConvertTo can be
 * read back by ConvertFrom. The Default entry is displayed together with the public static
 * DefaultValue it resolves to, and all instances share that value.
 */
using System;

namespace SharpReader.UI
{
	/// <summary>
	/// SharpReader-specific converter for AutoOpenLinkEnum values.
	/// </summary>
	public class AutoOpenLinkTypeConverter : System.ComponentModel.StringConverter
	{
		/// <summary>
		/// The value Default is displayed as; changing it affects every instance.
		/// </summary>
		public static Model.AutoOpenLinkEnum DefaultValue = Model.AutoOpenLinkEnum.IfNoDescriptionPresent;

		public AutoOpenLinkTypeConverter() : base()
		{
		}

		public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) 
		{
			return true;
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
		{
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(
				new string[] { "Default", "Always", "Never", "If no description present"} );
		}

		public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) 
		{
			// False allows free-typed text; ConvertFrom throws for anything outside the known
			// phrases.
			return false;
		}

		private string Convert(Model.AutoOpenLinkEnum autoOpenLinks)
		{
			// For Default, Convert calls itself on DefaultValue, so the initial setting renders as
			// "Default (If no description present)". IfNoDescriptionPresent is special-cased
			// because its enum name has no spaces, and its text must match the list entry and the
			// string parsed in ConvertFrom.
			if (autoOpenLinks == Model.AutoOpenLinkEnum.Default)
				return "Default (" + Convert(DefaultValue) + ")";
			else if (autoOpenLinks == Model.AutoOpenLinkEnum.IfNoDescriptionPresent)
				return "If no description present";
			else
				return autoOpenLinks.ToString();
		}

		// converts from a AutoOpenLinkEnum -> string
		public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String) && value is Model.AutoOpenLinkEnum)
			{
				Model.AutoOpenLinkEnum autoOpenLinks = (Model.AutoOpenLinkEnum) value;

				return Convert(autoOpenLinks);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
  
		// converts from a string -> AutoOpenLinkEnum
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) 
		{
			if (value is System.String)
			{
				// Matching is case-insensitive. The prefix test lets "Default (...)" text
				// round-trip to Default.
				string aString = ((string) value).ToLower();

				if (aString.StartsWith("default"))
					return Model.AutoOpenLinkEnum.Default;
				else if (aString == "always")
					return Model.AutoOpenLinkEnum.Always;
				else if (aString == "never")
					return Model.AutoOpenLinkEnum.Never;
				else if (aString == "if no description present")
					return Model.AutoOpenLinkEnum.IfNoDescriptionPresent;
				else
					throw new ArgumentException("Can not convert '" + (string) value + "' to a AutoOpenLinkEnum");
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
