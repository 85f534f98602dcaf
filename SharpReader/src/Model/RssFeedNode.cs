/*
 * Holds the shared settings and cached counts for a node in a tree of feeds and categories. Each
 * setting stores either an explicit value or an "inherit" marker (-1, or Default). Its GetActual
 * method returns the explicit value, otherwise asks ParentCategory, otherwise returns a fixed root
 * default. The effective refresh interval is cached instead of computed on demand. It is
 * recomputed whenever RefreshMinutes or ParentCategory is assigned, and subclasses hear of real
 * changes through ActualRefreshMinutesChanged. Item counts are cached lazily with -1 meaning "not
 * yet counted", and InvalidateItemCounts resets that marker on this node and, optionally, on every
 * ancestor.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;
using log4net;

namespace SharpReader.Model
{
	/// <summary>
	/// A base class for any node in the feed heirarchy tree.
	/// </summary>
	public abstract class RssFeedNode : IDisposable
	{
        private static readonly ILog _logger = Log.LogWrapper.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

		/* properties */

		private int							_refreshMinutes = -1;
		/// <summary>
		/// Cached result of UpdateActualRefreshMinutes; stays 0 when no node up to the root has an
		/// explicit interval.
		/// </summary>
		private int							_actualRefreshMinutes = 0;
		private DefaultableBoolean			_purgeUnreadItems = DefaultableBoolean.Default;
		private int							_purgeMaxDays = -1;
		private int							_purgeMaxItems = -1;
		private AutoOpenLinkEnum			_autoOpenLinks = AutoOpenLinkEnum.Default;
		private DefaultableBoolean			_alertNewItems = DefaultableBoolean.Default;
		protected int						_numberOfItems = -1;
		protected int						_numberOfUnreadItems = -1;

		private RssFeedsCategory			_parentCategory;
		private string						_name;
		private object						_tag;

		/* Public methods */

		protected abstract void ActualRefreshMinutesChanged();
		public abstract void RefreshContents();
		public abstract void LoadContents(string cacheDirectory);
		public abstract void SaveContents(string cacheDirectory);
		public abstract RssFeed FindFeedByUrl(string url);
		protected internal abstract void CleanupAfterRemove();
		public abstract ArrayList GetItems();
		public abstract void RefreshBackLinks();
		public abstract void Dispose();

		protected RssFeedNode()
		{
		}

		protected RssFeedNode(string name)
		{
			this.Name = name;
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return _name; }
			set {
				_name = value; 
			}
		}

		[XmlAttribute("refreshMinutes"), DefaultValue(-1)]
		public int RefreshMinutes
		{
			get {
				return _refreshMinutes; 
			}
			set {
				// Values above 525600 are clamped to it; smaller values, including the -1 inherit
				// marker, pass through unchanged.
				_refreshMinutes = Math.Min(525600, value);
				UpdateActualRefreshMinutes();
			}
		}

		public int GetActualRefreshMinutes()
		{
			return _actualRefreshMinutes;
		}

		internal void UpdateActualRefreshMinutes()
		{
			// Remembering the old value means subclasses are notified only on a real change. For
			// example, with RefreshMinutes -1 and a parent whose actual value is 30, this becomes
			// 30, and the hook fires only if it was not already 30.
			int prev = _actualRefreshMinutes;
			if ( RefreshMinutes != -1 )
				_actualRefreshMinutes = RefreshMinutes;
			else if ( ParentCategory == null )
				_actualRefreshMinutes = 0;
			else
                _actualRefreshMinutes = ParentCategory.GetActualRefreshMinutes();

			if ( prev != _actualRefreshMinutes )
				ActualRefreshMinutesChanged();
		}

		[XmlAttribute("purgeUnread"), DefaultValue(DefaultableBoolean.Default)]
		public DefaultableBoolean PurgeUnreadItems
		{
			get {
				return _purgeUnreadItems;
			}
			set {
				_purgeUnreadItems = value; 
			}
		}

		public bool GetActualPurgeUnreadItems()
		{
			// A Default on this node defers upward, so a feed set to Default under a category set
			// to Yes returns true.
			if ( PurgeUnreadItems != DefaultableBoolean.Default )
				return PurgeUnreadItems == DefaultableBoolean.Yes;
			else if ( ParentCategory == null )
				return false;
			else
                return ParentCategory.GetActualPurgeUnreadItems();
		}

		[XmlAttribute("purgeMaxItems"), DefaultValue(-1)]
		public int PurgeMaxItems
		{
			get { 
				return _purgeMaxItems; 
			}
			set {
				_purgeMaxItems = value; 
			}
		}

		public int GetActualPurgeMaxItems()
		{
			// Any negative value, not only -1, means inherit; at the root the fallback is 0.
			if ( PurgeMaxItems >= 0 )
				return PurgeMaxItems;
			else if ( ParentCategory == null )
				return 0;
			else
                return ParentCategory.GetActualPurgeMaxItems();
		}

		[XmlAttribute("purgeMaxDays"), DefaultValue(-1)]
		public int PurgeMaxDays
		{
			get { 
				return _purgeMaxDays; 
			}
			set {
				_purgeMaxDays = value; 
			}
		}

		public int GetActualPurgeMaxDays()
		{
			// Same inheritance rule as purge max items: negative inherits, root falls back to 0.
			if ( PurgeMaxDays >= 0 )
				return PurgeMaxDays;
			else if ( ParentCategory == null )
				return 0;
			else
                return ParentCategory.GetActualPurgeMaxDays();
		}

		[XmlAttribute("autoOpenLinks"), DefaultValue(AutoOpenLinkEnum.Default)]
		public AutoOpenLinkEnum AutoOpenLinks
		{
			get {
				return _autoOpenLinks;
			}
			set {
				_autoOpenLinks = value; 
			}
		}

		public AutoOpenLinkEnum GetActualAutoOpenLinks()
		{
			// When no node in the chain sets a value, the root fallback is IfNoDescriptionPresent.
			if ( AutoOpenLinks != AutoOpenLinkEnum.Default )
				return AutoOpenLinks;
			else if ( ParentCategory == null )
				return AutoOpenLinkEnum.IfNoDescriptionPresent;
			else
                return ParentCategory.GetActualAutoOpenLinks();
		}

		[XmlAttribute("alertNewItems"), DefaultValue(DefaultableBoolean.Default)]
		public DefaultableBoolean AlertNewItems
		{
			get {
				return _alertNewItems;
			}
			set {
				_alertNewItems = value; 
			}
		}

		public bool GetActualAlertNewItems()
		{
			// With no explicit setting anywhere in the chain, alerts default to on.
			if ( AlertNewItems != DefaultableBoolean.Default )
				return AlertNewItems == DefaultableBoolean.Yes;
			else if ( ParentCategory == null )
				return true;
			else
                return ParentCategory.GetActualAlertNewItems();
		}

		[XmlIgnore]
		public object Tag
		{
			get { 
				return _tag; 
			}
			set {
				_tag = value; 
			}
		}

		public void Remove()
		{
			// Detaches from the parent's Feeds list first. Subclass cleanup still runs for a node
			// with no parent, and _parentCategory itself is not cleared here.
			if ( ParentCategory != null )
                ParentCategory.Feeds.Remove(this);
			CleanupAfterRemove();
		}

		public virtual int GetNumberOfUnreadItems()
		{
			// Counts only items that are unread or updated and pass InFilter. The result is reused
			// until InvalidateItemCounts resets it to -1.
			if ( _numberOfUnreadItems == -1 )
			{
				int count = 0;
				foreach ( RssItem ri in GetItems() )
					if ( ri.IsUnreadOrUpdated && ri.InFilter() )
						count ++;
				_numberOfUnreadItems = count;
			}

			return _numberOfUnreadItems;
		}

		public virtual int GetNumberOfItems()
		{
			if ( _numberOfItems == -1 )
			{
				int count = 0;
				foreach ( RssItem ri in GetItems() )
					if ( ri.InFilter() )
						count ++;
				_numberOfItems = count;
			}

			return _numberOfItems;
		}

		public virtual void InvalidateItemCounts(bool updateParents, bool updateChildren)
		{
			_numberOfItems = -1;
			_numberOfUnreadItems = -1;

			// Ancestors' fields are reset directly rather than through the virtual method, so
			// category overrides do not run for them.
			if ( updateParents )
			{
                RssFeedsCategory category = ParentCategory;
				while ( category != null )
				{
					category._numberOfItems = -1;
					category._numberOfUnreadItems = -1;
					category = category.ParentCategory;
				}
			}
		}

		[XmlIgnoreAttribute]
		public virtual RssFeedsCategory ParentCategory
		{
			get {
				return _parentCategory;
			}
			set {
				_parentCategory = value;
				// Assigning a parent recomputes the inherited refresh interval, which may fire
				// ActualRefreshMinutesChanged.
				UpdateActualRefreshMinutes();
			}
		}

        public bool HasAncestor(RssFeedNode node)
		{
            RssFeedNode rfn = this;
			// The check starts at this node, so a node counts as its own ancestor. A null argument
			// never matches and returns false.
			do
			{
				if ( node == rfn )
					return true; 
				rfn = rfn.ParentCategory;
			}
			while ( rfn != null );

			return false;
		}
	}
}
