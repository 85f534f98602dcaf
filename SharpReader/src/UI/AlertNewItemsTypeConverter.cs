/*
 * Converts DefaultableBoolean values to and from the strings a property grid shows in its
 * drop-down. The abstract base class provides the Default/Yes/No list and does the parsing. A
 * subclass supplies the value that Default resolves to through GetDefaultValue, so Default is
 * displayed together with its effective value. AlertNewItemsTypeConverter reads a public static
 * field, so changing that field changes the text shown by every instance.
 */
using System;

namespace SharpReader.UI
{
	/// <summary>
	/// SharpReader-specific converter for DefaultableBoolean converter values.
	/// </summary>
	public abstract class DefaultableBooleanTypeConverter : System.ComponentModel.StringConverter
	{
		/// <summary>
		/// Supplies the Yes/No value that Default stands for; Convert shows it in brackets after
		/// Default.
		/// </summary>
		protected abstract bool GetDefaultValue();

		public DefaultableBooleanTypeConverter() : base()
		{
		}

		public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) 
		{
			return true;
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
		{
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(new string[] { "Default", "Yes", "No"} );
		}

		public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) 
		{
			// False lets the user type free text as well as pick from the list; ConvertFrom
			// rejects anything it cannot match.
			return false;
		}

		private string Convert(Model.DefaultableBoolean aValue)
		{
			// For example, Default with GetDefaultValue returning true renders as "Default (Yes)";
			// Yes and No render as their enum names.
			if (aValue == Model.DefaultableBoolean.Default)
				return "Default (" + (GetDefaultValue() ? "Yes" : "No") + ")";
			else
				return aValue.ToString();
		}

		// converts from a DefaultableBoolean -> string
		public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String) && value is Model.DefaultableBoolean)
			{
				Model.DefaultableBoolean aValue = (Model.DefaultableBoolean) value;

				return Convert(aValue);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
  
		// converts from a string -> DefaultableBoolean
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) 
		{
			if (value is System.String)
			{
				// Lower-casing makes matching case-insensitive. StartsWith accepts the "Default
				// (Yes)" text produced by ConvertTo, so a displayed value converts back unchanged.
				string aString = ((string) value).ToLower();

				if (aString.StartsWith("default"))
					return Model.DefaultableBoolean.Default;
				else if (aString == "yes")
					return Model.DefaultableBoolean.Yes;
				else if (aString == "no")
					return Model.DefaultableBoolean.No;
				else
					throw new ArgumentException("Can not convert '" + (string) value + "' to a Max Age");
			}
			return base.ConvertFrom(context, culture, value);
		}
	}

    /// <summary>
    /// SharpReader-specific converter for AlertNewItems converter values.
    /// </summary>
    public class AlertNewItemsTypeConverter : DefaultableBooleanTypeConverter
    {
        /// <summary>
        /// Static and shared by all instances; it is read each time a Default value is rendered.
        /// </summary>
        public static bool DefaultValue = false;

        protected override bool GetDefaultValue()
        {
            return DefaultValue;
        }
    }
}
