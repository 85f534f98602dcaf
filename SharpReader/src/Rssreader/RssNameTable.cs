/*
 * Builds one XmlNameTable preloaded with the namespace URIs and element names an RSS or RDF feed
 * reader needs, and keeps the atomized object that the table returns for each string. The
 * properties expose these atoms so that code sharing the table can match an XmlReader's LocalName
 * or NamespaceURI by object reference instead of comparing characters. All the work happens in the
 * constructor, so every atom is set before any property can be read.
 */
using System;
using System.Xml;

namespace SharpReader.Rssreader
{
	/// <summary>
	/// Fills its table once in the constructor and never adds to it or replaces it afterwards, so
	/// each atom keeps the same reference for the object's whole lifetime.
	/// </summary>
	public class RssNameTable
	{
		/// <summary>
		/// Backs the NameTable property; the atoms below only match names read through a reader or
		/// document built on this same table.
		/// </summary>
		private XmlNameTable _rssNameTable;
		// namespaces
		private object _internNamespaceRss;
		private object _internNamespaceDc;
		private object _internNamespaceDcTerms;
		private object _internNamespaceContent;
		private object _internNamespaceReqv;
		private object _internNamespaceRss09;
		private object _internNamespaceRss091;
		private object _internNamespaceRss092;
		private object _internNamespaceRss093;
		private object _internNamespaceUserlandRss20;
		private object _internNamespaceRss20;
		private object _internNamespaceXhtml;
		private object _internNamespaceSlash;
		private object _internNamespaceWellFormedWeb;
		// root elements
		private object _internRss;
		/// <summary>
		/// Lower-case and upper-case forms are kept apart because name table lookups are
		/// case-sensitive, so "rdf" and "RDF" are two separate atoms.
		/// </summary>
		private object _internRdf;
		private object _internRDF;
		// common elements
		private object _internBase;
		private object _internItem;
		private object _internImage;
		private object _internChannel;
		/// <summary>
		/// Gives the atom for empty names, such as the NamespaceURI a reader reports for an element
		/// in no namespace.
		/// </summary>
		private object _internEmptyString;
		// elements
		private object _internTitle;
		private object _internLink;
		private object _internUrl;
		private object _internWidth;
		private object _internHeight;
		private object _internDescription;
		private object _internGuid;
		private object _internIdentifier;
		private object _internEncoded;		// content:encoded
		private object _internBody;				// content:body
		private object _internSubject;
		private object _internCategory;
		private object _internDate;
		private object _internPubDate;
		private object _internComments;
		private object _internSkipHours;
		private object _internSkipDays;
		private object _internHour;
		private object _internDay;
		private object _internModified;
		private object _internCreator;
		private object _internAuthor;
		private object _internSource;
		private object _internCommentRss;

		/// <summary>
		/// Pass this table to XmlReaderSettings, XmlTextReader or XmlDocument; names those objects
		/// read then come back as the exact instances held in the fields, which makes reference
		/// comparison valid.
		/// </summary>
		public XmlNameTable NameTable
		{
			get { return _rssNameTable; }
		}

		// <summary>
		// common namespaces
		// </summary>
		public object InternNamespaceRss
		{
			get { return _internNamespaceRss; }
		}

		public object InternNamespaceDc
		{
			get { return _internNamespaceDc; }
		}

		public object InternNamespaceDcTerms
		{
			get { return _internNamespaceDcTerms; }
		}

		public object InternNamespaceContent
		{
			get { return _internNamespaceContent; }
		}

		public object InternNamespaceReqv
		{
			get { return _internNamespaceReqv; }
		}

		public object InternNamespaceRss09
		{
			get { return _internNamespaceRss09; }
		}

		public object InternNamespaceRss091
		{
			get { return _internNamespaceRss091; }
		}

		public object InternNamespaceRss092
		{
			get { return _internNamespaceRss092; }
		}

		public object InternNamespaceRss093
		{
			get { return _internNamespaceRss093; }
		}

		public object InternNamespaceUserlandRss20
		{
			get { return _internNamespaceUserlandRss20; }
		}

		public object InternNamespaceRss20
		{
			get { return _internNamespaceRss20; }
		}

		public object InternNamespaceXhtml
		{
			get { return _internNamespaceXhtml; }
		}

		public object InternNamespaceSlash
		{
			get { return _internNamespaceSlash; }
		}

		public object InternNamespaceWellFormedWeb
		{
			get { return _internNamespaceWellFormedWeb; }
		}

		/*
		 * Root Elements
		 */
		public object InternRss
		{
			get { return _internRss; }
		}

		public object InternRdf
		{
			get { return _internRdf; }
		}

		public object InternRDF
		{
			get { return _internRDF; }
		}

		/*
		 * Common Elements
		 */
		public object InternBase
		{
			get { return _internBase; }
		}

		public object InternItem
		{
			get { return _internItem; }
		}

		public object InternImage
		{
			get { return _internImage; }
		}
		
		public object InternChannel
		{
			get { return _internChannel; }
		}

		public object InternEmptyString
		{
			get { return _internEmptyString; }
		}

		/*
		 * 
		 * Elements
		 * 
		 * */
		public object InternTitle
		{
			get { return _internTitle; }
		}

		public object InternLink
		{
			get { return _internLink; }
		}

		public object InternUrl
		{
			get { return _internUrl; }
		}

		public object InternWidth
		{
			get { return _internWidth; }
		}

		public object InternHeight
		{
			get { return _internHeight; }
		}

		public object InternDescription
		{
			get { return _internDescription; }
		}

		public object InternGuid
		{
			get { return _internGuid; }
		}

		public object InternIdentifier
		{
			get { return _internIdentifier; }
		}

		public object InternEncoded
		{
			get { return _internEncoded; }
		}

		public object InternBody
		{
			get { return _internBody; }
		}

		public object InternSubject
		{
			get { return _internSubject; }
		}

		public object InternCategory
		{
			get { return _internCategory; }
		}

		public object InternDate
		{
			get { return _internDate; }
		}

		public object InternPubDate
		{
			get { return _internPubDate; }
		}

		public object InternComments
		{
			get { return _internComments; }
		}

		public object InternSkipHours
		{
			get { return _internSkipHours; }
		}

		public object InternSkipDays
		{
			get { return _internSkipDays; }
		}

		public object InternHour
		{
			get { return _internHour; }
		}

		public object InternDay
		{
			get { return _internDay; }
		}

		public object InternModified
		{
			get { return _internModified; }
		}

		public object InternCreator
		{
			get { return _internCreator; }
		}

		public object InternAuthor
		{
			get { return _internAuthor; }
		}

		public object InternSource
		{
			get { return _internSource; }
		}

		public object InternCommentRss
		{
			get { return _internCommentRss; }
		}

		/// <summary>
		/// Adds every string to a fresh NameTable in one pass; Add returns the stored instance for
		/// a string, and that instance is what each field keeps.
		/// </summary>
		public RssNameTable()
		{
			// make a namebtable that's preloaded with interned strings
			_rssNameTable = new NameTable();
			// Adding the empty string first gives empty names an atom like the other names.
			_internEmptyString = _rssNameTable.Add(String.Empty);

			// namespaces
			_internNamespaceRss = _rssNameTable.Add("http://purl.org/rss/1.0/");
			_internNamespaceDc = _rssNameTable.Add("http://purl.org/dc/elements/1.1/");
			_internNamespaceDcTerms = _rssNameTable.Add("http://purl.org/dc/terms/");
			_internNamespaceContent = _rssNameTable.Add("http://purl.org/rss/1.0/modules/content/");
			_internNamespaceReqv = _rssNameTable.Add("http://purl.org/rss/1.0/modules/richequiv/");
			_internNamespaceRss09 = _rssNameTable.Add("http://my.netscape.com/rdf/simple/0.9/");
			_internNamespaceRss091 = _rssNameTable.Add("http://backend.userland.com/rss091");
			_internNamespaceRss092 = _rssNameTable.Add("http://backend.userland.com/rss092");
			_internNamespaceRss093 = _rssNameTable.Add("http://backend.userland.com/rss093");
			_internNamespaceUserlandRss20 = _rssNameTable.Add("http://backend.userland.com/rss2");
			_internNamespaceRss20 = _rssNameTable.Add("http://purl.org/rss/2.0/");
			_internNamespaceXhtml = _rssNameTable.Add("http://www.w3.org/1999/xhtml");
			_internNamespaceSlash = _rssNameTable.Add("http://purl.org/rss/1.0/modules/slash/");
			_internNamespaceWellFormedWeb = _rssNameTable.Add("http://wellformedweb.org/CommentAPI/");

			// root elements
			_internRss = _rssNameTable.Add("rss");
			// Both spellings are added because the table would otherwise hand back a new string
			// for the spelling that is missing, and that string would equal neither field by
			// reference.
			_internRdf = _rssNameTable.Add("rdf");
			_internRDF = _rssNameTable.Add("RDF");

			// common elements
			_internBase = _rssNameTable.Add("base");
			_internItem = _rssNameTable.Add("item");
			_internImage = _rssNameTable.Add("image");
			_internChannel = _rssNameTable.Add("channel");

			// None of these names repeats an earlier entry, so each field gets its own atom;
			// adding a name already in the table would return the existing instance, and two
			// fields would then share one reference.
			_internTitle = _rssNameTable.Add("title");
			_internLink = _rssNameTable.Add("link");
			_internUrl = _rssNameTable.Add("url");
			_internWidth = _rssNameTable.Add("width");
			_internHeight = _rssNameTable.Add("height");
			_internDescription = _rssNameTable.Add("description");
			_internGuid = _rssNameTable.Add("guid");
			_internIdentifier = _rssNameTable.Add("identifier");
			_internEncoded = _rssNameTable.Add("encoded");
			_internBody = _rssNameTable.Add("body");
			_internSubject = _rssNameTable.Add("subject");
			_internCategory = _rssNameTable.Add("category");
			_internDate = _rssNameTable.Add("date");
			// Case matters here as well: a feed writing "pubdate" would not match this atom.
			_internPubDate = _rssNameTable.Add("pubDate");
			_internModified = _rssNameTable.Add("modified");
			_internComments = _rssNameTable.Add("comments");
			_internSkipHours = _rssNameTable.Add("skipHours");
			_internSkipDays = _rssNameTable.Add("skipDays");
			_internHour = _rssNameTable.Add("hour");
			_internDay = _rssNameTable.Add("day");
			_internCreator = _rssNameTable.Add("creator");
			_internAuthor = _rssNameTable.Add("author");
			_internSource = _rssNameTable.Add("source");
			_internCommentRss = _rssNameTable.Add("commentRss");
		}


		/// <summary>
		/// Returns a new RssNameTable on every call, each with its own NameTable. For example, if a
		/// reader is built on table A, the LocalName "item" it reports is table A's InternItem;
		/// comparing it by reference with table B's InternItem can give false even though the text
		/// is identical. Keep one instance for every reader and comparison that must match.
		/// </summary>
		public static RssNameTable getInstance()
		{
			return new RssNameTable();
		}
	}
}
