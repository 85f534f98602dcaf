/*
 * Exposes one RssFeed's settings to a property grid and converts its integer settings to and from
 * readable text. FeedProperties forwards each property to the feed; renaming also refreshes the
 * feed's tree node through the form, and a URL change must first be confirmed. Each converter maps
 * sentinel integers to words (-1 is Default, shown with the converter's static DefaultValue) and
 * other values to units of time or counts. Standard values are offered as a drop-down but are not
 * exclusive, so any typed text goes through ConvertFrom, which throws ArgumentException when it
 * cannot parse it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Diagnostics;
using System.Windows.Forms;
using System.Web;
using System.Text.RegularExpressions;

using SharpReader.Model;

namespace SharpReader.UI {
	public class FeedProperties {
		#region Public Methods
		public FeedProperties(RssFeed feed, SharpReaderForm form) {
			_feed = feed;
			_form = form;
		}
		#endregion

		#region Public Properties
		// Define a name category
		[Category(" Feed"), Description("The name of this feed.")]
		public string Name {
			get { return _feed.Name; }
			set { 
				_feed.Name = value;
			
				// Tag holds the feed's TreeNode when it has one; with a null Tag only the model
				// changes.
				if (_feed.Tag != null) {
					_form.UpdateTreeNodeText((TreeNode) _feed.Tag, false, false);
				}
			}
		}

		/// <summary>
		/// The leading space in " Feed" sorts this category ahead of "Auto Purge" when the grid
		/// orders categories alphabetically.
		/// </summary>
		[Category(" Feed"), Description("The Address of this feed.")]
		public string URL {
			get { return _feed.Url; }
			set {
				const string WARNING = "Are you sure you wish to change the URL for this feed\nfrom {0}\nto {1} ?";
                
				// Answering No leaves the URL as it was without any message.
				if (MessageBox.Show(String.Format(WARNING, _feed.Url, value), 
					"SharpReader", MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) == DialogResult.Yes) {
					// Any exception from the feed's Url setter is caught and shown with its type
					// and stack trace instead of reaching the grid.
					try {
						_feed.Url = value;
					} catch(Exception ex)   {
                        var msg = "Unable to change URL to " + value + 
						          "\n\n" + ex.Message + "\n\n" +
						          ex.GetType() + "\n\nStack Trace:\n" + 
						          ex.StackTrace;
                        MessageBox.Show(msg,
							"SharpReader", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
		}
        
		/// <summary>
		/// DefaultValue(-1) lets the grid treat -1 (Default) as the unmodified value, which it can
		/// reset to.
		/// </summary>
		[Category(" Feed"), Description("The refresh rate for this feed."),
			DefaultValue(-1),
			TypeConverter(typeof(RefreshRateTypeConverter))]
		public int RefreshRate {
			get { return _feed.RefreshMinutes; }
			set { _feed.RefreshMinutes = value; }
		}

		[Category(" Feed"), Description("Automatically open items in this feed instead of showing their description?"),
			DefaultValue(AutoOpenLinkEnum.Default),
			TypeConverter(typeof(AutoOpenLinkTypeConverter))]
		public AutoOpenLinkEnum AutoOpenLinks {
			get { return _feed.AutoOpenLinks; }
			set { _feed.AutoOpenLinks = value; }
		}

		[Category(" Feed"), Description("Set to Yes to show a systray alert popup when new items arrive."),
			DefaultValue(DefaultableBoolean.Default),
			TypeConverter(typeof(AlertNewItemsTypeConverter))]
		public DefaultableBoolean AlertNewItems {
			get { return _feed.AlertNewItems; }
			set { _feed.AlertNewItems = value; }
		}

		[Category("Auto Purge"), Description("Set to Yes to purge unread items as well as read ones. If No, only items marked as read will be purged."),
			DefaultValue(DefaultableBoolean.Default),
			TypeConverter(typeof(PurgeUnreadItemsTypeConverter))]
		public DefaultableBoolean PurgeUnreadItems {
			get { return _feed.PurgeUnreadItems; }
			set { _feed.PurgeUnreadItems = value; }
		}

		[Category("Auto Purge"), Description("The amount of time since an item was read to keep it. After this time has passed, items will be automatically deleted."),
			DefaultValue(-1),
			TypeConverter(typeof(MaxAgeTypeConverter))]
		public int MaxAge {
			get { return _feed.PurgeMaxDays; }
			set { _feed.PurgeMaxDays = value; }
		}

		[Category("Auto Purge"), Description("The maximum number of items to keep for this feed."),
			DefaultValue(-1),
			TypeConverter(typeof(MaxItemsTypeConverter))]
		public int MaxItems {
			get { return _feed.PurgeMaxItems; }
			set { _feed.PurgeMaxItems = value; }
		}
		#endregion

		#region Private Fields
		private RssFeed _feed;
		private SharpReaderForm _form;
		#endregion
	}

	/// <summary>
	/// Converts a refresh interval in minutes; -1 is Default, 0 is Manual Only and -2 is Never.
	/// </summary>
	public class RefreshRateTypeConverter : StringConverter	{
		public static int DefaultValue = 0;
		/// <summary>
		/// Accepts an optional "every" followed either by optional day, hour and minute parts, each
		/// with an optional number, or by an h:mm or hh:mm time. A number must be followed by
		/// whitespace, so "2 hours" captures "2 " for hour; "every hour" captures an empty hour
		/// group. Empty text also matches, with no group succeeding.
		/// </summary>
		private static readonly Regex REFRESH_RATE_REGEX = new Regex(@"^(every\s+)?(?:((?<day>(\d+\s)?)\s*days?,?\s*)?((?<hour>(\d+\s)?)\s*hours?,?\s*)?((?<min>(\d+\s)?)\s*minutes?)?|(?<hour>\d\d?):(?<min>\d\d))\s*$", RegexOptions.Compiled|RegexOptions.IgnoreCase);

		public RefreshRateTypeConverter() {
		}
		/// <summary>
		/// Supported but not exclusive standard values give a drop-down list that still accepts
		/// typed text.
		/// </summary>
		override public bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}
        
		override public StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)  {
			return new StandardValuesCollection(new String[] {
										  	"Default", 
											"Never", 
											"Manual Only", 
											"Every 15 minutes", 
											"Every 30 minutes", 
											"Every 45 minutes", 
											"Every hour", 
											"Every 2 hours", 
											"Every 4 hours",
											"Every 8 hours",
											"Every day"});
		}
        
		override public bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
			return false;
		}

		/// <summary>
		/// Builds "Every ..." text from minutes. Apart from Default, Manual Only and Never, each
		/// nonzero unit is written, and the number is left out only when that unit is exactly one
		/// and stands alone: 60 gives "Every Hour", 120 gives "Every 2 Hours", and 90 gives "Every
		/// 1 Hour, 30 Minutes".
		/// </summary>
		private string Convert(int refreshRateInMinutes) {
			if (refreshRateInMinutes == -1) {
				return "Default ("+Convert(DefaultValue)+")";
			} else if (refreshRateInMinutes == 0) {
				return "Manual Only";
			} else if (refreshRateInMinutes == -2) {
				return "Never";
			}

			// Integer division splits the minutes, e.g. 1530 gives 1 day, 1 hour and 30 minutes,
			// written "Every 1 Day, 1 Hour, 30 Minutes".
			int days = refreshRateInMinutes / (24 * 60);
			int hours = (refreshRateInMinutes % (24 * 60)) / 60;
			int minutes = refreshRateInMinutes % 60;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
			sb.Append("Every ");
			bool first = true;
			if (days > 0) {
				if (days > 1 || hours > 0 || minutes > 0) {
					sb.Append(days);
					sb.Append(" ");
				}
				sb.Append("Day");	
				if (days > 1) {
					sb.Append("s");
				}
				first = false;
			}
			if (hours > 0) {
				if (!first) {
					sb.Append(", ");
				}				
				if (days > 0 || hours > 1 || minutes > 0) {
					sb.Append(hours);
					sb.Append(" ");
				}				
				sb.Append("Hour");
				if (hours > 1) {
					sb.Append("s");
				}
				first = false;
			}
			if (minutes > 0) {
				if (!first) {
					sb.Append(", ");
				}
				if (days > 0 || hours > 0 || minutes > 1) {
					sb.Append(minutes);
					sb.Append(" ");
				}				
				sb.Append("Minute");
				if (minutes > 1) {
					sb.Append("s");
				}
			}
			
			return sb.ToString();
		}

		#region ConvertTo

		override public object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType) {
			// Only an Int32 converted to string is handled here; every other request goes to
			// StringConverter.
			if (destinationType == typeof(string) && value is Int32) {
				Int32 refreshRateInMinutes = (Int32) value;
				return Convert(refreshRateInMinutes);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion

		#region ConvertFrom

		override public object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if(value is string)	{
				try {
					// Lowercasing makes the keywords case-insensitive, and the "default" prefix
					// test also accepts the grid's own display text, such as "Default (Manual
					// Only)".
					String str = ((string)value).ToLower();

					if (str.StartsWith("default")) {
						return -1;
					} else if (str == "manual only") {
						return 0;
					} else if (str == "never") {
						return -2;
					}
                
					Match match = REFRESH_RATE_REGEX.Match(str);
					if (match.Success) {
						Group day = match.Groups["day"];
						Group hour = match.Groups["hour"];
						Group min = match.Groups["min"];

						int refreshRate = 0;

						if (day.Success) {
							refreshRate += GetNumber(day.Value) * (60 * 24);
						}
                        
						if (hour.Success) {
							refreshRate += GetNumber(hour.Value) * 60;
						}
                        
						if (min.Success) {
							refreshRate += GetNumber(min.Value);
						}
                        
						// A total of 0, as from empty text or "every" alone, falls through to the
						// generic error below; 1 to 9 minutes gets its own message.
						if (refreshRate > 0) {
							if (refreshRate >= 10) {
								return refreshRate;
							} else {
								throw new ArgumentException("Refresh rate needs "+
								"to be at least 10 minutes.");
							}
						}
					}
				} catch(ArgumentException) {
					// The minimum-rate ArgumentException is rethrown so its message survives; any
					// other exception is swallowed and replaced by the generic message.
					throw;
				} catch {
				}
                
				throw new ArgumentException("Can not convert '" + value + "' to a Refresh Rate");
			}
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// A unit word without a number yields an empty capture that fails to parse, so it counts
		/// as 1: "every hour" gives 60 and "every day" gives 1440.
		/// </summary>
		private int GetNumber(string str) {
			try {
				return Int32.Parse(str);
			} catch (Exception) {
				return 1;
				
			}
		}

		#endregion

	}

	/// <summary>
	/// Supplies the default for the unread-purge setting by returning the static DefaultValue from
	/// GetDefaultValue.
	/// </summary>
	public class PurgeUnreadItemsTypeConverter : DefaultableBooleanTypeConverter {
		override protected bool GetDefaultValue() {
			return DefaultValue;
		}

		public PurgeUnreadItemsTypeConverter() {
		}

		public static bool DefaultValue = false;
	}	

	/// <summary>
	/// Converts a purge age in days; any negative value is Default and 0 is None. A year counts as
	/// 365 days and a week as 7.
	/// </summary>
	public class MaxAgeTypeConverter : StringConverter	{
		public static int DefaultValue = 0;
		/// <summary>
		/// Year, week and day parts must come in that order, each with a number, with optional
		/// commas between them; empty text matches with a zero total.
		/// </summary>
		private static readonly Regex MAX_AGE_REGEX = new Regex(@"^((?<year>\d+)\s*years?,?\s*)?((?<week>\d+)\s*weeks?,?\s*)?((?<day>\d+)\s*days?)?\s*$", RegexOptions.Compiled|RegexOptions.IgnoreCase);

		public MaxAgeTypeConverter() {
		}

		override public bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}
        
		override public StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)  {
			return new StandardValuesCollection(new String[] {
										  "Default", "None", 
										  "1 day", "2 days", "4 days", 
										  "1 week", "2 weeks", "4 weeks",
										  "8 weeks", "26 weeks",
										  "1 year"});
		}
        
		override public bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
			return false;
		}

		private string Convert(int ageInDays) {
			if (ageInDays < 0) {
				return "Default ("+Convert(DefaultValue)+")";
			} else if (ageInDays == 0) {
				return "None";
			}

			// Example: 380 days gives 1 year, then 15 days left, which is 2 weeks and 1 day,
			// written "1 Year, 2 Weeks, 1 Day"; parsing that text adds back 365 + 14 + 1 = 380.
			int years = ageInDays / 365;
			int weeks = ((ageInDays % 365) / 7);
			int days = (ageInDays % 365) % 7;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
			bool first = true;
			if (years > 0) {
				sb.Append(years);
				sb.Append(" Year");
				if (years > 1) {
					sb.Append("s");
				}
				first = false;
			}
			if (weeks > 0) {
				if (!first) {
					sb.Append(", ");
				}				
				sb.Append(weeks);
				sb.Append(" Week");
				if (weeks > 1) {
					sb.Append("s");
				}
				first = false;
			}
			if (days > 0) {
				if (!first) {
					sb.Append(", ");
				}				
				sb.Append(days);
				sb.Append(" Day");
				if (days > 1) {
					sb.Append("s");
				}
			}			
			
			return sb.ToString();
		}

		#region ConvertTo

		override public object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType) {
			if (destinationType == typeof(string) && value is Int32) {
				Int32 ageInDays = (Int32) value;
				return Convert(ageInDays);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion

		#region ConvertFrom

		override public object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if(value is string)
			{
				try {
					String str = ((string)value).ToLower();
					if (str.StartsWith("default")) {
						return -1;
					} else if (str == "none") {
						return 0;
					}

					Match match = MAX_AGE_REGEX.Match(str);
					if (match.Success) {
						Group year = match.Groups["year"];
						Group week = match.Groups["week"];
						Group day = match.Groups["day"];

						int ageInDays = 0;

						if (year.Success) {
							// A number too large for Int32 throws here; the bare catch below turns
							// it into the generic message.
							ageInDays += Int32.Parse(year.Value) * 365;
						}
                        
						if (week.Success) {
							ageInDays += Int32.Parse(week.Value) * 7;
						}
                        
						if (day.Success) {
							ageInDays += Int32.Parse(day.Value);
						}
                        
						// A zero total is not returned, so "0 days" is rejected and only "none"
						// yields 0.
						if (ageInDays > 0) {
							return ageInDays;
						}
					}
				} catch {
				}
                
				throw new ArgumentException("Can not convert '" + value + "' to a Max Age");
			}
			return base.ConvertFrom(context, culture, value);
		}

		#endregion

	}

	/// <summary>
	/// Converts a maximum item count; any negative value is Default, 0 is Unlimited and other
	/// values are shown as the plain number.
	/// </summary>
	public class MaxItemsTypeConverter : StringConverter {
		public static int DefaultValue = 0;

		public MaxItemsTypeConverter() {
		}

		override public bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}
        
		override public StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)  {
			return new StandardValuesCollection(new String[] {
										  "Default", "Unlimited", 
										  "10", "20", "30", "40", "50"});
		}
                
		override public bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
			return false;
		}
		#region ConvertTo

		public string Convert(int maxItems) {
			if (maxItems < 0) {
				return "Default ("+Convert(DefaultValue)+")";
			} else if (maxItems == 0) {
				return "Unlimited";
			}

			return maxItems.ToString();
		}

		override public object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType) {
			if (destinationType == typeof(string) && value is Int32) {
				Int32 maxItems = (Int32) value;
				return Convert(maxItems);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion

		#region ConvertFrom

		override public object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if(value is string)
			{
				try {
					String str = ((string)value).ToLower();
					if (str.StartsWith("default")) {
						return -1;
					} else if (str == "unlimited") {
						return 0;
					}
                
					// Whatever Int32.Parse accepts is returned as typed, so a negative number is
					// stored and then shown as Default.
					return Int32.Parse(str);
				} catch {
				}
                
				throw new ArgumentException("Can not convert '" + value + "'");
			}
			return base.ConvertFrom(context, culture, value);
		}

		#endregion
	}
}
