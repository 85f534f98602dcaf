/*
 * Holds the feed data model and its XML mappings: a tree of categories and feeds, each feed's
 * parsed contents and items, the filter that decides which items are shown, and OPML import and
 * export between an outline document and that tree. Category operations such as refresh, load,
 * save, cleanup and dispose recurse through Feeds to every child node, and item counts are cached
 * per node until InvalidateItemCounts clears them. Owner back-references are not serialized, so
 * RefreshBackLinks must run after a tree or contents is deserialized. Items cache their filter
 * result against the static RssItem.Filter, and the setters that change filtered data reset that
 * cache. The two plugin wrappers build an XML document from an item, hand it to an external
 * blogging extension and show any exception from it in a message box instead of letting it
 * propagate.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using System.Collections;

using SharpReader.Model;
using SharpReader.Util;
using SharpReader.Log;
using SharpReader.Blogsphere;

namespace SharpReader.Model
{
	/// <summary>
	/// Replacement for standard RSS which doesn't support items
	/// not on channel level.
	/// </summary>
	[XmlRoot("rss")]
	public class RssFeedContents
	{
		private static readonly log4net.ILog _logger = LogWrapper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The items of this feed; the XmlElement mapping on Items writes each one directly under
		/// the root element, with no wrapping element.
		/// </summary>
		private ArrayList          _items = new ArrayList(8);
		private string             _title = "";
		private string             _description = "";
		private string             _webPageUrl = "";

		/// <summary>
		/// Start as empty arrays rather than null, so a feed that declares no skip rules still
		/// yields zero-length arrays.
		/// </summary>
		private int[]              _skipHours = new int[0];
		private DayOfWeek[]        _skipDays = new DayOfWeek[0];

        /// <summary>
        /// Owning feed; it is XmlIgnore, so it is not saved and must be set again after loading, or
        /// is created lazily by RssItem.CommentFeedContents for comment feeds.
        /// </summary>
        private RssFeed            _feed = null;
        private FeedImage          _image = null;
        private bool               _isActive = true;

		public RssFeedContents() { }

		/// <summary>
		/// DefaultValue("") makes XmlSerializer omit the element when the value is empty, and a
		/// missing element leaves the field at "".
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
        public string Title
        {
            get { return _title; }

            set { _title = value; }
        }

		[System.ComponentModel.DefaultValue("")]
        public string Description
        {
            get { return _description; }
            
            set { _description = value; }
        }

        [System.ComponentModel.DefaultValue("")]
        public string WebPageUrl
        {
            get { return _webPageUrl; }

            set { _webPageUrl = value; }
        }

        public FeedImage Image
        {
            get { return _image; }

            set { _image = value; }
        }

        /// <summary>
        /// Each value is written as an hour element inside a wrapper element named after the
        /// property.
        /// </summary>
        [XmlArrayItem("hour")]
		public int[] SkipHours
		{
			get { return _skipHours; }

			set { _skipHours = value; }
		}

		[XmlArrayItem("day")]
		public DayOfWeek[] SkipDays
		{
			get { return _skipDays; }

			set  { _skipDays = value; }
		}

		[XmlElement(Type=typeof(RssItem))]
		public ArrayList Items
		{
            get { return _items; }

            set { _items = value; }
		}

		/// <summary>
		/// Points every item back at this contents, which RssItem.GetFeed depends on, and recurses
		/// into comment feed contents; reading CommentFeedContents may also create that comment
		/// feed's RssFeed wrapper.
		/// </summary>
		public void RefreshBackLinks()
		{
			foreach (RssItem item in Items)
			{
				item.SetFeedContents(this);

                if (item.CommentFeedContents != null)
                    item.CommentFeedContents.RefreshBackLinks();
			}
		}

		[XmlIgnore]
        public RssFeed Feed
        {
            get { return _feed; }

            set { _feed = value; }
        }

        [XmlIgnore]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
	}


	/// <summary>
	/// The frontpage category, 
	/// </summary>
	[XmlRoot("feeds")]
	public class RssFeedsCategory : RssFeedNode
	{
		private static readonly log4net.ILog _logger = LogWrapper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Mixed list of subcategories and feeds in display order; InsertSubCategory replaces the
		/// whole list.
		/// </summary>
		private ArrayList _feeds = new ArrayList(8);

		public RssFeedsCategory() : base() { }

		public RssFeedsCategory(string name) : base(name) { }
    
		/// <summary>
		/// Two XmlElement mappings let subcategories and feeds be interleaved as child elements,
		/// the serializer choosing the type per element; because the property has only a getter,
		/// the serializer fills the existing list through Add.
		/// </summary>
		[XmlElement(Type=typeof(RssFeedsCategory)), XmlElement(Type=typeof(RssFeed))]
		public IList Feeds
		{
			get
			{
				return _feeds;
			}
		}

        /// <summary>
        /// Inserts at the given index by swapping _feeds for the list returned by
        /// ListHelper.CopyAndInsert, so a list reference taken from Feeds before the call may not
        /// show the new category; the parent link is set afterwards.
        /// </summary>
        public RssFeedsCategory InsertSubCategory(int index, string name)
        {
            RssFeedsCategory cat = new RssFeedsCategory(name);
            _feeds = ListHelper.CopyAndInsert(_feeds, index, cat);
            cat.ParentCategory = this;

            return cat;
        }

        /// <summary>
        /// Unlike InsertSubCategory, this appends to the existing list in place and then links the
        /// feed to this category.
        /// </summary>
        public RssFeed AddFeed(string name, string url)
        {
            RssFeed feed = new RssFeed(name, url);
            Feeds.Add(feed);
            feed.ParentCategory = this;

            return feed;
        }

        /// <summary>
        /// When this category's effective refresh interval changes, every child recomputes its own,
        /// and child categories pass it on further down.
        /// </summary>
        protected override void ActualRefreshMinutesChanged()
        {
            foreach (RssFeedNode feedNode in Feeds)
            {
                feedNode.UpdateActualRefreshMinutes();
            }
        }

        /// <summary>
        /// Child categories recurse, so one call refreshes every feed in the subtree.
        /// </summary>
        public override void RefreshContents()
		{
			foreach (RssFeedNode feedNode in Feeds)
			{
				feedNode.RefreshContents();
			}
		}

		/// <summary>
		/// The same cache directory is passed to every node of the subtree.
		/// </summary>
		public override void LoadContents(string cacheDirectory)
		{
			foreach (RssFeedNode feedNode in Feeds)
			{
				feedNode.LoadContents(cacheDirectory);
			}
		}

		public override void SaveContents(string cacheDirectory)
		{
			foreach (RssFeedNode feedNode in Feeds)
			{
				feedNode.SaveContents(cacheDirectory);
			}
		}

		/// <summary>
		/// Cleanup recurses so a removed category releases every feed beneath it.
		/// </summary>
		protected internal override void CleanupAfterRemove()
		{
			foreach (RssFeedNode feedNode in Feeds)
			{
				feedNode.CleanupAfterRemove();
			}
		}

		/// <summary>
		/// Depth-first search in list order; the first match wins, and null comes back when nothing
		/// matches, including for an empty category.
		/// </summary>
		public override RssFeed FindFeedByUrl(string url)
		{
			RssFeed foundFeed;

			foreach (RssFeedNode feedNode in Feeds)
			{
				foundFeed = feedNode.FindFeedByUrl(url);
				if (foundFeed != null)
					return foundFeed;
			}

			return null;
		}		

        /// <summary>
        /// A value of -1 means not yet computed; the sum of the children is stored and reused until
        /// InvalidateItemCounts resets it. Example: feeds with 3 and 4 unread give 7, and later
        /// calls return 7 without walking the children.
        /// </summary>
        public override int GetNumberOfUnreadItems()
        {
            if (_numberOfUnreadItems == -1)
            {
                int numberOfUnreadItems = 0;

                foreach (RssFeedNode node in Feeds)
                {
                    numberOfUnreadItems += node.GetNumberOfUnreadItems();
                }

                _numberOfUnreadItems = numberOfUnreadItems;
            }

            return _numberOfUnreadItems;
        }

        /// <summary>
        /// Same caching scheme as the unread count, over all items.
        /// </summary>
        public override int GetNumberOfItems()
        {
            if (_numberOfItems == -1)
            {
                int numberOfItems = 0;

                foreach (RssFeedNode node in Feeds)
                {
                    numberOfItems += node.GetNumberOfItems();
                }

                _numberOfItems = numberOfItems;
            }

            return _numberOfItems;
        }

        /// <summary>
        /// Children are invalidated with updateParents false so they do not walk back up to this
        /// category; the base call then clears this node and, if asked, its parents.
        /// </summary>
        public override void InvalidateItemCounts(bool updateParents, bool updateChildren)
        {
            if (updateChildren)
            {
                foreach (RssFeedNode node in Feeds)
                {
                    node.InvalidateItemCounts(false, updateChildren);
                }
            }

            base.InvalidateItemCounts(updateParents, updateChildren);
        }

        /// <summary>
        /// Capacity comes from the cached total; Sort uses RssItem.CompareTo, so the merged list
        /// runs newest first.
        /// </summary>
        public override ArrayList GetItems()
        {
            ArrayList itemsArray = new ArrayList(GetNumberOfItems());

            foreach (RssFeedNode feed in Feeds)
            {
                itemsArray.AddRange(feed.GetItems());
            }
				
            itemsArray.Sort();

            return itemsArray;
        }

        /// <summary>
        /// Each child's parent link is restored before it recurses, so after deserialization the
        /// whole tree is relinked from this node down.
        /// </summary>
        public override void RefreshBackLinks()
        {
            foreach (RssFeedNode node in Feeds)
            {
                node.ParentCategory = this;
                node.RefreshBackLinks();
            }
        }

        public override void Dispose()
        {
            foreach (RssFeedNode node in Feeds)
            {
                node.Dispose();
            }
        }
    }

    /// <summary>
    /// List whose add and remove hooks keep each node's ParentCategory in step with its membership.
    /// </summary>
    public class RssFeedNodeCollection : CollectionBaseExt
    {
        private RssFeedsCategory _category;

        internal RssFeedNodeCollection(RssFeedsCategory category)
        {
            _category = category;
        }

        public RssFeedNode this[int Index]
        {
            get { return (RssFeedNode) base.List[Index]; }
            set { base.List[Index] = value; }
        }

        public void Add(RssFeedNode feedNode)
        {
            base.List.Add(feedNode);
        }

        public RssFeedsCategory Category
        {
            get { return _category; }
        }

        /// <summary>
        /// Called by the base collection on insert; links the node to the owning category.
        /// </summary>
        protected override void OnObjectAdded(object obj)
        {
            ((RssFeedNode) obj).ParentCategory = _category;
        }

        /// <summary>
        /// Called on removal; unlinks the node so it no longer points at this category.
        /// </summary>
        protected override void OnObjectRemoved(object obj)
        {
            ((RssFeedNode) obj).ParentCategory = null;
        }
    }
}

namespace SharpReader.Model
{
    /// <summary>
    /// Item identifier whose equality depends only on Value.
    /// </summary>
    public class RssGuid
    {
        private string _value = "";
        /// <summary>
        /// Default true matches DefaultValue(true), so the isPermaLink attribute is written only
        /// when it is false.
        /// </summary>
        private bool _isPermaLink = true;

        public RssGuid() {}

        public RssGuid(string aValue, bool isPermaLink)
        {
            _value = aValue;
            _isPermaLink = isPermaLink;
        }

        /// <summary>
        /// The identifier is the element's text, and the permalink flag is an attribute.
        /// </summary>
        [XmlText]
        public string Value
        {
            get { return _value; }

            // Incoming text is trimmed, e.g. " abc \n" becomes "abc"; null is kept as null.
            set { _value = value == null ? null : value.Trim(); }
        }

        [DefaultValue(true),XmlAttribute("isPermaLink")]
        public bool IsPermaLink
        {
            get { return _isPermaLink; }

            set { _isPermaLink = value; }
        }

        /// <summary>
        /// Casting to object avoids calling this operator recursively. Two nulls are equal, and
        /// IsPermaLink is ignored, so ("a", true) equals ("a", false).
        /// </summary>
        public static bool operator==(RssGuid x, RssGuid y)
        {
            if ((object)x == null)
            {
                return (object)y == null;
            }

            return (object)y != null && x.Value == y.Value;
        }

        public static bool operator!=(RssGuid x, RssGuid y)
        {
            return !(x == y);
        }

        public override bool Equals(object o)
        {
            return this == (RssGuid) o;
        }

        /// <summary>
        /// Hashes Value only, which matches the equality rule; a null value hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (_value == null)
                return 0;
            else
                return _value.GetHashCode();
        }
    }


	/// <summary>
	/// Represents an RSS item, a topic on a feed.
	/// </summary>
	public class RssItem : IComparable, ILinkable
	{
		private string        _title = "";
		private string        _link = "";
		private string        _description = "";
		private ArrayList     _subject = new ArrayList(1); 
		private bool          _isRead = false;
		private bool          _isUpdated = false;
		private DateTime      _pubDate;
		private DateTime      _parseDate;
        private bool          _isDateFromFeed = false;
        private RssGuid       _guid = null;
		private RssFeedContents _feedContents = null;
		private string        _commentsUrl = "";
		/// <summary>
		/// -1 means the comment count is unknown; DefaultValue(-1) keeps it out of the saved XML.
		/// </summary>
		private int           _numberOfComments = -1;
		private bool          _isDeleted = false;
		private bool          _isErrorMessage = false;
		/// <summary>
		/// _lastFilter and _inFilter cache the last InFilter result, keyed by filter reference;
		/// null forces a new evaluation.
		/// </summary>
		private RssItemFilter _lastFilter = null;
        private bool          _inFilter;
		/// <summary>
		/// Plain-text title computed lazily; null means it must be rebuilt from title or
		/// description.
		/// </summary>
		private string        _textOnlyTitle = null;
		private bool          _isLocked = false;
		private string		  _author = "";
		private RssSource	  _source = null;
		private string        _commentRss = null;
		private bool          _stillInFeed = true;
		private RssFeedContents _commentFeedContents = null;
		private bool		  _isNew = false;
		/// <summary>
		/// -1 means no flag; a filter with a flag of 0 or more matches only that exact value.
		/// </summary>
		private int			  _flag = -1;
		private string		  _xmlBase = "";
		private ArrayList		  _enclosureUrls = new ArrayList(1);

		public RssItem() {}

		/// <summary>
		/// Method that update non-stored parts of this one with the items on the
		/// 
		/// </summary>
		/// <param name="newItem">An item with new values, should be a feed parsed from an internet source</param>
		/// <returns>Returns <code>true</code> if it deemed nesessary to re-evaluate the filter-condition
		/// this item is compared to, return <code>false</code> if the previous evaluation assument still
		/// holds</returns>
		public bool UpdateContents(RssItem newItem)
		{
			// Content counts as updated only if the description changed on an item that is not
			// deleted. A changed title, link or comment count also makes the caller re-evaluate
			// the filter.
			bool contentsUpdated = !_isDeleted && _description != newItem._description;
			bool filterInvalidated = contentsUpdated || _title != newItem._title || _link != newItem._link ||
				_numberOfComments != newItem._numberOfComments;

			_title      = newItem._title;
			_link       = newItem._link;
			_description = newItem._description;
            // When the description changed, all three dates come from the new copy. Otherwise only
            // a feed-supplied publication date is adopted and the parse date keeps its first-seen
            // value; e.g. same description with IsDateFromFeed true replaces PubDate but not
            // ParseDate.
            if (contentsUpdated)
            {
                _isDateFromFeed = newItem._isDateFromFeed;
                _parseDate = newItem._parseDate;
                _pubDate = newItem._pubDate;
            }
            else if (newItem._isDateFromFeed)
            {
                _isDateFromFeed = newItem._isDateFromFeed;
                _pubDate = newItem._pubDate;
            }

			// OR-ed in, so an item stays marked updated until IsUpdated is cleared, even if later
			// copies are unchanged.
			_isUpdated |= contentsUpdated;
			_subject    = newItem._subject;
			_guid = newItem._guid;
			_commentsUrl = newItem._commentsUrl;
			_numberOfComments = newItem._numberOfComments;
			// Read, deleted, locked, flag and comment-feed state are not copied, so the user's own
			// state survives a refresh.
			_isErrorMessage = false;
            // The cached filter result is dropped regardless of the returned value.
            _lastFilter = null;
            _textOnlyTitle = newItem._textOnlyTitle;
			_author = newItem._author;
			_source = newItem._source;
			_commentRss = newItem._commentRss;
			// Every merge marks the item as present in the current feed and no longer new.
			_stillInFeed = true;
			_isNew = false;
			_enclosureUrls = newItem._enclosureUrls;

			return filterInvalidated;
		}

		public bool TextContains(string str)
		{
			CompareInfo compareInfo = CultureInfo.CurrentCulture.CompareInfo;
			
			int pos = compareInfo.IndexOf(TextOnlyTitle, str, CompareOptions.IgnoreCase);
			if (pos != -1)
				return true;

			// A word that is absent from the raw description returns false without stripping
			// markup. A word found only in markup fails the final check; e.g. "div" against
			// "<div>hi</div>" matches the raw text but not "hi".
			pos = compareInfo.IndexOf(Description, str, CompareOptions.IgnoreCase);
			if (pos == -1)
				return false;

			pos = compareInfo.IndexOf(GetTextOnlyDescription(), str, CompareOptions.IgnoreCase);
			return pos != -1;
		}

		/// <summary>
		/// Shared by all items. Assigning a new instance makes every item recompute on its next
		/// InFilter call, because the cache compares references.
		/// </summary>
		public static RssItemFilter Filter = RssItemFilter.EMPTY_FILTER;

		/// <summary>
		/// Evaluates again only when the current filter is not the cached one or a setter cleared
		/// the cache.
		/// </summary>
		public bool InFilter()
		{
			if (_lastFilter != Filter)
			{
				_lastFilter = Filter;
				_inFilter = _lastFilter.InFilter(this);
			}

			return _inFilter;
		}

		[DefaultValue("")]
		public string Title
		{
			get { return _title; }
			
			set 
			{
				// Trims, then clears both the plain-text title and the filter cache, since each
				// depends on the title.
				_title = value.Trim();

				_textOnlyTitle = null;
				_lastFilter = null;
			}
		}

		/// <summary>
		/// Strips tags, resolves entities and trims; if nothing is left, the plain-text description
		/// is used instead.
		/// </summary>
		private void ResetTextOnlyTitle()
		{
			string resolvedTitle = MLHelper.ResolveHtmlEntities(MLHelper.RemoveTags(_title));
			resolvedTitle = resolvedTitle.Trim();
			if (resolvedTitle.Length > 0)
				_textOnlyTitle = resolvedTitle;
			else
			{
				string resolvedDescription = GetTextOnlyDescription();
				if (resolvedDescription.Length <= 80)
					_textOnlyTitle = resolvedDescription;
				else
				{
					// Looks for a newline only in the first 80 characters. A newline at 30 gives
					// 30 characters plus "..."; with no newline, or one at position 0, the cut is
					// at 80.
					int pos = resolvedDescription.IndexOf("\n", 0, 80);
					int cutoff = pos > 0 ? pos : 80;
					_textOnlyTitle = resolvedDescription.Substring(0, cutoff) + "...";
				}
			}
		}

		public string TextOnlyTitle
		{
			get 
			{
				if (_textOnlyTitle == null)
					ResetTextOnlyTitle();

				return _textOnlyTitle;
			}
		}

		[DefaultValue("")]
		public string Link
		{
			get { return _link; }
			
			set { _link = value; }
		}

		public RssGuid Guid
		{
			get { return _guid; }

			set { _guid = value; }
		}

		[DefaultValue("")]
		public string Description
		{
			get { return _description; }
			
			set 
			{
				_description = value.Trim();
				_lastFilter = null;
                
                // Only an empty title derives the plain-text title from the description, so only
                // then does a new description invalidate it.
                if (_title != null && _title.Length == 0)
                    _textOnlyTitle = null;
			}
		}

		/// <summary>
		/// Recomputed on every call rather than cached.
		/// </summary>
		public string GetTextOnlyDescription()
		{
			string resolvedDescription = MLHelper.ResolveHtmlEntities(MLHelper.RemoveTags(_description));
			return resolvedDescription.Trim();
		}

		/// <summary>
		/// The default equals DateTime.MinValue, so an unset date is left out of the XML.
		/// </summary>
		[DefaultValue(typeof(DateTime), "0001-01-01T00:00:00.0000000")]
		public DateTime PubDate
		{
			get { return _pubDate; }

			set { _pubDate = value; }
		}

        [DefaultValue(false)]
        public bool IsDateFromFeed
        {
            get { return _isDateFromFeed; }

            set { _isDateFromFeed = value; }
        }

		/// <summary>
		/// RssItemFilter compares this date against its maximum-age cutoff.
		/// </summary>
		[DefaultValue(typeof(DateTime), "0001-01-01T00:00:00.0000000")]
		public DateTime ParseDate
		{
			get { return _parseDate; }

			set { _parseDate = value; }
		}

		/// <summary>
		/// Each subject string is written as its own element, with no wrapper.
		/// </summary>
		[XmlElement(Type=typeof(string))]
		public ArrayList Subject
		{
			get { return _subject; }
			
			set { _subject = value; }
		}

		[XmlElement(Type=typeof(string), ElementName="enclosureUrl")]
		public ArrayList EnclosureURLs
		{
			get { return _enclosureUrls; }

			set { _enclosureUrls = value; }
		}

		[DefaultValue(false)]
		public bool IsRead
		{
			get { return _isRead; }
			
			set 
			{
				_isRead = value;
				_lastFilter = null;
			}
		}

		[DefaultValue(true)]
		public bool StillInFeed
		{
			get { return _stillInFeed; }

			set { _stillInFeed = value; }
		}

		[DefaultValue(false)]
		public bool IsUpdated
		{
			get { return _isUpdated; }
			
			set 
			{
				_isUpdated = value;
				_lastFilter = null;
			}
		}

		/// <summary>
		/// True for an item never read, or one read but changed since.
		/// </summary>
		public bool IsUnreadOrUpdated
		{
			get { return _isUpdated || !_isRead; }
		}

		[DefaultValue("")]
		public string CommentsUrl
		{
			get { return _commentsUrl; }
			
			set { _commentsUrl = value; }
		}

		[DefaultValue(-1)]
		public int NumberOfComments
		{
			get { return _numberOfComments; }

			set { _numberOfComments = value; }
		}

		[DefaultValue(false)]
		public bool IsDeleted
		{
			get { return _isDeleted; }
			
			set 
			{
				_isDeleted = value;
				_lastFilter = null;

				// Deleting an item with a non-empty link detaches its comment feed through the
				// CommentFeedContents setter and drops the item from BlogSphere; clearing the flag
				// does not undo either step.
				if (_isDeleted && Link != null && Link.Length > 0)
				{
					// Setting this to null ensures that the RssFeed for comments
					// are removed from the BlogSphere
					CommentFeedContents = null;

					BlogSphere.RemoveItem(this);
				}
			}
		}

		[DefaultValue(false)]
		public bool IsErrorMessage
		{
			get { return _isErrorMessage; }

			set { _isErrorMessage = value; }
		}

		[DefaultValue(false)]
		public bool IsLocked
		{
			get { return _isLocked; }

			set { _isLocked = value; }
		}

		[DefaultValue("")]
		public string Author
		{
			get { return _author; }
			
			// Interning lets items with the same author share a single string instance.
			set { _author = string.Intern(value); }
		}

		public RssSource Source
		{
			get { return _source; }

			set { _source = value; }
		}

		public string CommentRss
		{
			get { return _commentRss; }

			set { _commentRss = value; }
		}

		[DefaultValue(-1)]
		public int Flag
		{
			get { return _flag; }
			set { _flag = value; }
		}

		[DefaultValue("")]
		public string XmlBase
		{
			get { return _xmlBase; }
			set { _xmlBase = value; }
		}

		/// <summary>
		/// Lazily attaches an RssFeed wrapper to comment contents that have none, e.g. after
		/// loading, since Feed is not serialized; its URL comes from CommentRss and it points back
		/// at this item.
		/// </summary>
		public RssFeedContents CommentFeedContents
		{
			get
			{
				if (_commentFeedContents != null && _commentFeedContents.Feed == null)
				{
					_commentFeedContents.Feed = new RssFeed();
					_commentFeedContents.Feed.Contents = _commentFeedContents;
					_commentFeedContents.Feed.Url = _commentRss;
					_commentFeedContents.Feed.IsCommentFeedTo = this;
				}

				return _commentFeedContents;
			}

			set
			{
				// Only clearing to null unregisters the old comment feed from BlogSphere and
				// disposes it; a non-null replacement skips both steps.
				if (value == null && _commentFeedContents != null)
				{
					BlogSphere.RemoveFeed(_commentFeedContents.Feed);
					_commentFeedContents.Feed.Dispose();
				}

				_commentFeedContents = value;
			}
		}

		[XmlIgnore]
		public bool IsNew
		{
			get { return _isNew; }

			set { _isNew = value; }
		}

        /// <summary>
        /// The comparison is negated so that newer items sort first; an item with a later PubDate
        /// than the other yields a negative result.
        /// </summary>
        public int CompareTo(Object obj)
        {
            return -(PubDate.CompareTo(((RssItem)obj).PubDate));
        }

		public void SetFeedContents(RssFeedContents rssFeedContents)
		{
			_feedContents = rssFeedContents;
		}

        /// <summary>
        /// Requires SetFeedContents to have been called first, as RssFeedContents.RefreshBackLinks
        /// does.
        /// </summary>
        public RssFeed GetFeed()
        {
            return _feedContents.Feed;
        }
    }
}

namespace SharpReader.Model
{
	/// <summary>
	/// This class represents a number of highlight-conditions that can be 
	/// </summary>
	public class RssItemFilter
	{
		private static readonly log4net.ILog _logger = LogWrapper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private string[] _filter;
		/// <summary>
		/// Zero means no age limit; otherwise items whose ParseDate ticks fall below this value are
		/// excluded.
		/// </summary>
		private long     _minParseDateInTicks;
		private bool     _unreadOnly;
		private bool	 _lockedOnly;
		private int		 _flag;

		/// <summary>
		/// Initializes a new instance of the <see cref="RssItemFilter"/> class. Anded together.
		/// </summary>
		/// <param name="filter">Array of filtering words </param>
		/// <param name="maxAgeInMinutes">Excludes items parsed before this number of minutes</param>
		/// <param name="unreadOnly">If <code>true</code>, only feeds that has not been read is considered</param>
		/// <param name="flag">Only feeds with given flag. -1 for no filtering</param>
		public RssItemFilter(string[] filter, int maxAgeInMinutes, bool unreadOnly, bool lockedOnly, int flag)
		{
			// Example: 60 minutes is 60 × 600,000,000 ticks, so the cutoff lies 36,000,000,000
			// ticks before now.
			if (maxAgeInMinutes == 0)
				_minParseDateInTicks = 0;
			else
				_minParseDateInTicks = DateTime.Now.Ticks - TimeSpan.TicksPerMinute * maxAgeInMinutes;

			// Lowercased copies leave the caller's array untouched.
			_filter = new string[filter.Length];
			for (int i=filter.Length-1; i>=0; --i)
				_filter[i] = filter[i].ToLower();

			_unreadOnly = unreadOnly;
			_lockedOnly = lockedOnly;
			_flag = flag;
		}


		/// <summary>
		/// True if any criterion is active; when false, InFilter accepts every item that is not
		/// deleted.
		/// </summary>
		public bool FilterSet
		{
			get
			{
				return _filter.Length != 0 || _minParseDateInTicks != 0 || _unreadOnly || _lockedOnly || _flag >= 0;
			}
		}

		public bool DateFilterSet
		{
			get
			{
				return _minParseDateInTicks != 0;
			}
		}

		public bool UnreadOnly
		{
			get
			{
				return _unreadOnly;
			}
		}

		public bool InFilter(RssItem item)
		{
			// Deleted items are hidden even by the empty filter.
			if (item.IsDeleted)
				return false;

			if (!FilterSet)
				return true;

			// With no date limit the cutoff is 0, which no tick count is below.
			if (item.ParseDate.Ticks < _minParseDateInTicks)
				return false;

			if (_unreadOnly && item.IsRead)
				return false;

			if (_lockedOnly && !item.IsLocked)
				return false;

			if (_flag >= 0 && item.Flag != _flag)
				return false;
		
			// Every non-empty word must appear (AND); TextContains ignores case.
			foreach (string filterWord in _filter)
				if (filterWord.Length > 0 && !item.TextContains(filterWord))
					return false;

			return true;
		}

		public string[] FilterWords
		{
			get
			{
				return _filter;
			}
		}

		/// <summary>
		/// Filter with no criteria, assigned in the static constructor; RssItem.Filter starts as
		/// this instance.
		/// </summary>
		public readonly static RssItemFilter EMPTY_FILTER;

		static RssItemFilter()
		{
			EMPTY_FILTER = new RssItemFilter(new string[0], 0, false, false, -1);
		}
	}
}

namespace SharpReader.Model
{
	/// <summary>
	/// Source reference for an item: the title is the element text and the feed URL is the url
	/// attribute.
	/// </summary>
	public class RssSource
	{
		private string _feedUrl = "";
		private string _title = "";

		public RssSource() {}

		public RssSource(string aFeedUrl, string aTitle)
		{
			_feedUrl = aFeedUrl;
			_title = aTitle;
		}

		[XmlText]
		public string Title
		{
			get { return _title; 	  }
			set { _title = value; }
		}

		[XmlAttribute("url")]
		public string FeedUrl
		{
			get { return _feedUrl; }
			set { _feedUrl = value; }
		}

	}
}
namespace SharpReader.OPML 
{
	[XmlRoot("opml")]
	public class Opml 
	{
		[XmlElement("head")]
		public OpmlHead Head;

		[XmlElement("body")]
		public OpmlBody Body;

		public Opml() {}

		/// <summary>
		/// Export path: writes a fixed generator title in the head and the category's children in
		/// the body.
		/// </summary>
		public Opml(RssFeedsCategory cat)
		{
			Head = new OpmlHead();
			Head.Title = "Generated by SharpReader - http://www.feedreader.example";
			Body = new OpmlBody(cat);
		}

		/// <summary>
		/// Returns null for a document without a body.
		/// </summary>
		public RssFeedsCategory ToRssFeedsCategory(RssFeedsCategory existingFeeds)
		{
			if (Body == null)
				return null;

			return Body.ToRssFeedsCategory(existingFeeds);
		}

		/// <summary>
		/// Kept in one static instance because creating an XmlSerializer is costly.
		/// </summary>
		public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Opml));
	}

	/// <summary>
	/// This class will contain both the root categories AND the feed-entries directly
	/// </summary>
	public class OpmlBody 
	{
		[XmlElement("outline", typeof(OpmlOutline))]
		public IList Outlines = new ArrayList(8);

		public OpmlBody() {}

		/// <summary>
		/// One outline per direct child of the category; the category itself is not written, so its
		/// children become top-level outlines.
		/// </summary>
		public OpmlBody(RssFeedsCategory cat)
		{
			foreach (RssFeedNode rssNode in cat.Feeds)
			{
				Outlines.Add(new OpmlOutline(rssNode));
			}
		}

		/// <summary>
		/// Builds a new root and lets each outline add itself, skipping any feed URL already found
		/// in existingFeeds.
		/// </summary>
		public RssFeedsCategory ToRssFeedsCategory(RssFeedsCategory existingFeeds)
		{
			RssFeedsCategory rssFeedsCategory = new RssFeedsCategory();

			foreach (OpmlOutline outline in Outlines)
			{
				outline.AddToCategory(rssFeedsCategory, existingFeeds);
			}
			
			return rssFeedsCategory;
		}
	}

	public class OpmlHead 
	{
		[XmlElement("title")]
		public string Title;

		public OpmlHead() {}
	}

	public class OpmlOutline 
	{
		[XmlAttribute("type")]
		public string Type;

		//Doesn't comply to .net naming conventions, but neccesary other than via manual serialization
		[XmlAttribute("text")]
		public string Text
		{
			// Returning null keeps the text attribute out of the output. On load it fills Title
			// only when Title is still null, so which attribute wins depends on the order in which
			// the serializer reads them.
			get
			{
				return null;
			}
			set
			{
				if (Title == null)
					Title = value;
			}
		}

		[XmlAttribute("title")]
		public string Title;

		[XmlAttribute("description")]
		public string Description;

		[XmlAttribute("xmlUrl")]
		public string XmlUrl;

		//Doesn't comply to .net naming conventions, but neccesary other than via manual serialization
		[XmlAttribute("xmlurl")]
		public string Xmlurl
		{
			// Lower-case alias: on load it writes into XmlUrl, and its null getter keeps it out of
			// the output.
			get
			{
				return null;
			}
			set
			{
				XmlUrl = value;
			}
		}
		
		[XmlAttribute("htmlUrl")]
		public string HtmlUrl;

		//Doesn't comply to .net naming conventions, but neccesary other than via manual serialization
		[XmlAttribute("htmlurl")]
		public string Htmlurl
		{
			// Same alias scheme as Xmlurl, for HtmlUrl.
			get
			{
				return null;
			}
			set
			{
				HtmlUrl = value;
			}
		}

		[XmlElement("outline", typeof(OpmlOutline))]
		public IList Outlines = new ArrayList(8);

		public OpmlOutline() {}

		/// <summary>
		/// Categories become outlines with nested children and no URL; feeds carry their URLs,
		/// description and the type "rss".
		/// </summary>
		public OpmlOutline(RssFeedNode rssNode)
		{
			Title = rssNode.Name;

			if (rssNode is RssFeedsCategory)
			{
                RssFeedsCategory cat = (RssFeedsCategory)rssNode;
				foreach (RssFeedNode node in cat.Feeds)
				{
					Outlines.Add(new OpmlOutline(node));
				}
			}
			else
			{
                RssFeed feed = (RssFeed)rssNode;
                HtmlUrl = feed.Contents.WebPageUrl;
                XmlUrl = feed.Url;
                Description = feed.Contents.Description;
                Type = "rss";
			}
		}

		public void AddToCategory(RssFeedsCategory rssCategory, RssFeedsCategory existingFeeds)
		{
			RssFeedsCategory cat = rssCategory;			
			
			// An outline with children becomes a new subcategory named after its title, and its
			// own feed and children are added there instead of to rssCategory.
			if (Outlines.Count > 0)
			{
				cat = new RssFeedsCategory(Title);
                cat.ParentCategory = rssCategory;
                rssCategory.Feeds.Add(cat);
			}

			// A feed is created only if the outline has a URL, its type is missing or "rss" in any
			// case (e.g. "RSS" passes, "link" does not), and that URL is not already in
			// existingFeeds.
			if (XmlUrl != null && (Type == null || Type.ToLower() == "rss") && existingFeeds.FindFeedByUrl(XmlUrl) == null)
			{
				// Without a title, the URL is used as the feed name.
				RssFeed feed = new RssFeed(Title == null ? XmlUrl : Title, XmlUrl);
				if (HtmlUrl != null)
                    feed.Contents.WebPageUrl = HtmlUrl;
                if (Description != null)
                    feed.Contents.Description = Description;
                feed.ParentCategory = cat;
                cat.Feeds.Add(feed);
			}

			// Children are added under cat, which is this outline's subcategory if it has
			// children.
			foreach (OpmlOutline outline in Outlines)
			{
				outline.AddToCategory(cat, existingFeeds);
			}
		}
	}
}
namespace SharpReader.Plugin 
{
	public class BlogExtensionPlugin : SharpReaderPlugin
	{
		private static readonly log4net.ILog _logger = LogWrapper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// External extension that receives each item's XML.
		/// </summary>
		private Syndication.Extensibility.IBlogExtension _plugin;

		public BlogExtensionPlugin(Syndication.Extensibility.IBlogExtension plugin)
		{
			_plugin = plugin;
		}

		/// <summary>
		/// Builds the item's XML through PluginManager, logs it, and passes it to the extension
		/// with false as the second argument.
		/// </summary>
		public void ExecutePlugin(RssItem rssItem)
		{
			XmlDocument xmlDocument = PluginManager.BuildXmlForPlugin(rssItem);
			_logger.Debug(@"BlogThis(""" + xmlDocument.DocumentElement.OuterXml + @""")");

			//Show exceptions as messageboxes since such an exception would be fatal anyway
			//since it comes from the plugin.
			//
			//That would also mean that we're preventing ourselves from crashing
			//because of a bad plugin :)
			try 
			{
				_plugin.BlogItem(xmlDocument, false);
			}
			catch(Exception e)
			{
				MessageBox.Show("An error occured executing the BlogExtension plugin " + _plugin.GetType().ToString() + "\n\nPlease contact the plugin Author regarding this problem.\n\n" + e.ToString(), "Error executing plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Name and configuration support come from the wrapped extension.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return _plugin.DisplayName;
			}
		}

		public bool HasConfiguration
		{
			get 
			{
				return _plugin.HasConfiguration;
			}
		}

		public void Configure(IWin32Window parent)
		{
			_plugin.Configure(parent);
		}
	}
}
namespace SharpReader.Plugin 
{
	/// <summary>
	/// Wraps an IBlogThis extension; it has a fixed display name and no configuration.
	/// </summary>
	public class BlogThisPlugin : SharpReaderPlugin
	{
		private static readonly log4net.ILog _logger = LogWrapper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private Syndication.Extensibility.IBlogThis _plugin;

		public BlogThisPlugin(Syndication.Extensibility.IBlogThis plugin)
		{
			_plugin = plugin;
		}

		/// <summary>
		/// Same flow as BlogExtensionPlugin.ExecutePlugin, but calls the one-argument BlogItem.
		/// </summary>
		public void ExecutePlugin(RssItem rssItem) 
		{
			XmlDocument xmlDocument = PluginManager.BuildXmlForPlugin(rssItem);
			_logger.Debug(@"BlogThis(""" + xmlDocument.DocumentElement.OuterXml + @""")");

			//Show exceptions as messageboxes since such an exception would be fatal anyway
			//since it comes from the plugin.
			//
			//That would also mean that we're preventing ourselves from crashing
			//because of a bad plugin :)
			try 
			{
				_plugin.BlogItem(xmlDocument);
			}
			catch(Exception e)
			{
				MessageBox.Show("An error occured executing the BlogThis plugin " + _plugin.GetType().ToString() + "\n\nPlease contact the plugin Author regarding this problem.\n\n" + e.ToString(), "Error executing plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public string DisplayName
		{
			get
			{
				return "BlogThis";
			}
		}

		public bool HasConfiguration
		{
            get
            {
                return false;
            }
		}

		public void Configure(IWin32Window parent)
		{
			//Nothing to configure when BlogThis
		}
	}
}
