/*
 * Wraps an RssFeedsCategory as an object for the properties window, exposing its settings with
 * grid categories, descriptions, defaults and type converters. It works in one of two modes. With
 * applyImmediately, edits go straight to the live category. Otherwise edits go to a detached copy,
 * and ApplyChanges writes them back to the original. Setting Name also asks the owning form to
 * refresh the category's tree node text.
 */
using System;

using SharpReader.Model;

namespace SharpReader.UI
{
	/// <summary>
	/// Dummy class to hold category properties for the properties window.
	/// </summary>
	public class CategoryProperties
	{
		/// <summary>
		/// The object every property reads and writes: either the live category or the working
		/// copy.
		/// </summary>
		private Model.RssFeedsCategory _category;
		/// <summary>
		/// Stays null in apply-immediately mode; ApplyChanges uses that to detect the mode.
		/// </summary>
		private Model.RssFeedsCategory _originalCategory;
		private SharpReaderForm _form;

		public CategoryProperties(Model.RssFeedsCategory cat, SharpReaderForm form, bool applyImmediately)
		{
			_form = form;

			if (applyImmediately)
				_category = cat;
			else
			{
				_originalCategory = cat;
				// The copy keeps edits away from the original until ApplyChanges is called.
				_category = new Model.RssFeedsCategory();
				CopyProperties(cat, _category);
			}
		}

		/// <summary>
		/// Copies only these seven fields. Anything else, including Tag, is neither copied to the
		/// working copy nor written back.
		/// </summary>
		private static void CopyProperties(Model.RssFeedsCategory fromCat, Model.RssFeedsCategory toCat)
		{
			toCat.Name = fromCat.Name;
			toCat.RefreshMinutes = fromCat.RefreshMinutes;
			toCat.AutoOpenLinks = fromCat.AutoOpenLinks;
            toCat.AlertNewItems = fromCat.AlertNewItems;
			toCat.PurgeUnreadItems = fromCat.PurgeUnreadItems;
			toCat.PurgeMaxDays = fromCat.PurgeMaxDays;
			toCat.PurgeMaxItems = fromCat.PurgeMaxItems;
		}

		/// <summary>
		/// Valid only when constructed with applyImmediately false. It overwrites the original's
		/// fields with the edited values.
		/// </summary>
		public void ApplyChanges()
		{
			if (null == _originalCategory)
				throw new InvalidOperationException("Can't ApplyChanges() when applyImmediately is set.");

			CopyProperties(_category, _originalCategory);
		}

		// All properties of the category are exposed here for display 
		// in the properties window

		[System.ComponentModel.DescriptionAttribute("The name of this category")]
		[System.ComponentModel.CategoryAttribute(" Category")]
		public string Name
		{
			get
			{
				return _category.Name;
			}
			set
			{
				// The tree is refreshed only when Tag holds a node, and the cast assumes that node
				// is a TreeNode. Because CopyProperties does not copy Tag, the refresh depends on
				// the working copy's own Tag.
				_category.Name = value;

                // Force an update on the tree view node text
                if (_category.Tag != null)
					_form.UpdateTreeNodeText((System.Windows.Forms.TreeNode) _category.Tag, false, false);
			}
		}

		/// <summary>
		/// The leading space in " Category" sorts this group before "Auto Purge" in the
		/// alphabetized grid. DefaultValue(-1) makes the grid show other values in bold and makes
		/// Reset restore -1.
		/// </summary>
		[System.ComponentModel.CategoryAttribute(" Category")]
		[System.ComponentModel.TypeConverter(typeof(UI.RefreshRateTypeConverter))]
		[System.ComponentModel.DefaultValue(-1)]
		[System.ComponentModel.DescriptionAttribute("The refresh rate for all feeds in this category")]
		public int RefreshRate
		{
			get
			{
				return _category.RefreshMinutes;
			}
			set
			{
				_category.RefreshMinutes = value;
			}
		}

		[System.ComponentModel.DescriptionAttribute("Automatically open items in this category instead of showing their description?")]
		[System.ComponentModel.CategoryAttribute(" Category")]
		[System.ComponentModel.TypeConverter(typeof(UI.AutoOpenLinkTypeConverter))]
		[System.ComponentModel.DefaultValue(Model.AutoOpenLinkEnum.Default)]
		public Model.AutoOpenLinkEnum AutoOpenLinks
		{
			get
			{
				return _category.AutoOpenLinks;
			}
			set
			{
				_category.AutoOpenLinks = value;
			}
		}

		[System.ComponentModel.CategoryAttribute(" Category")]
		[System.ComponentModel.TypeConverter(typeof(UI.AlertNewItemsTypeConverter))]
		[System.ComponentModel.DefaultValue(Model.DefaultableBoolean.Default)]
		[System.ComponentModel.DescriptionAttribute("Set to Yes to show a systray alert popup when new items arrive.")]
		public Model.DefaultableBoolean AlertNewItems
		{
			get
			{
				return _category.AlertNewItems;
			}
			set
			{
				_category.AlertNewItems = value;
			}
		}

        /// <summary>
        /// A Default setting is shown and parsed by PurgeUnreadItemsTypeConverter.
        /// </summary>
        [System.ComponentModel.CategoryAttribute("Auto Purge")]
        [System.ComponentModel.DescriptionAttribute("Set to Yes to purge unread items as well as read ones. If No, only items marked as read will be purged.")]
        [System.ComponentModel.TypeConverter(typeof(UI.PurgeUnreadItemsTypeConverter))]
        [System.ComponentModel.DefaultValue(Model.DefaultableBoolean.Default)]
        public Model.DefaultableBoolean PurgeUnreadItems
        {
            get
            {
                return _category.PurgeUnreadItems;
            }
            set
            {
                _category.PurgeUnreadItems = value;
            }
        }

        /// <summary>
        /// Exposes PurgeMaxDays under a different name; MaxAgeTypeConverter controls how the number
        /// is shown.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(UI.MaxAgeTypeConverter))]
        [System.ComponentModel.DefaultValue(-1)]
        [System.ComponentModel.CategoryAttribute("Auto Purge")]
        [System.ComponentModel.DescriptionAttribute("The amount of time since an item was read to keep it. After this time has passed, items will be automatically deleted.")]
        public int MaxAge
        {
            get
            {
                return _category.PurgeMaxDays;
            }
            set
            {
                _category.PurgeMaxDays = value;
            }
        }

        /// <summary>
        /// Exposes PurgeMaxItems; -1 is the grid default, as for the other integer settings.
        /// </summary>
        [System.ComponentModel.DefaultValue(-1)]
        [System.ComponentModel.DescriptionAttribute("The maximum number of items to keep per feed in this category.")]
        [System.ComponentModel.TypeConverter(typeof(UI.MaxItemsTypeConverter))]
        [System.ComponentModel.CategoryAttribute("Auto Purge")]
        public int MaxItemsPerFeed
        {
            get
            {
                return _category.PurgeMaxItems;
            }
            set
            {
                _category.PurgeMaxItems = value;
            }
        }
	}
}
