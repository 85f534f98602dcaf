/*
 * Builds one System.Xml NameTable preloaded with the element names and namespace URIs used by RSS,
 * RDF and Atom feeds, and exposes each added entry as a read-only object property. The constructor
 * adds every string once and keeps the object that NameTable.Add returns. A reader that shares
 * this table returns that same instance for an equal name, so a local name or namespace can be
 * tested by reference instead of by string comparison. Contains only looks a name up and never
 * adds one.
 */
using System.Xml;

namespace SharpReader.Rssreader
{
	public class FeedNameTable
	{
		/// <summary>
		/// Assigned once in the constructor. Reference comparisons with the intern fields hold only
		/// for names that were read through this table.
		/// </summary>
		private XmlNameTable _feedNameTable;

		/// <summary>
		/// Namespace URIs for RSS 1.0 and its modules, Dublin Core elements and terms, several
		/// older RSS versions, XHTML and the comment API.
		/// </summary>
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

		/// <summary>
		/// Element names are case-sensitive, so rdf and RDF are separate entries with separate
		/// fields.
		/// </summary>
		private object _internRss;
		private object _internRdf;
		private object _internRDF;
		private object _internBase;
		private object _internItem;
		private object _internImage;
		private object _internChannel;
		private object _internEmptyString;
		private object _internTitle;
		private object _internLink;
		private object _internUrl;
		private object _internUri;
		private object _internWidth;
		private object _internHeight;
		private object _internDescription;
		private object _internGuid;
		private object _internIdentifier;
		private object _internEncoded;
		private object _internBody;
		private object _internSubject;
		private object _internCategory;
		private object _internDate;
		private object _internPubDate;
		private object _internComments;
		private object _internEnclosure;
		private object _internSkipHours;
		private object _internSkipDays;
		private object _internHour;
		private object _internDay;
		private object _internModified;
		private object _internCreator;
		private object _internAuthor;
		private object _internSource;
		private object _internCommentRss;
		private object _internCommentRSS;
		
		/// <summary>
		/// Atom element names and both Atom namespace URIs.
		/// </summary>
		private object _internFeed;
		private object _internEntry;
		private object _internNamespaceAtom03;
		private object _internNamespaceAtom;
		private object _internTagLine;
		private object _internIssued;
		private object _internUpdated;
		private object _internId;
		private object _internContent;
		private object _internSummary;
		private object _internName;
		private object _internSubtitle;

		/// <summary>
		/// Exposes the table so an XmlReader or XmlDocument can be created over it; that sharing is
		/// what makes the intern objects comparable by reference.
		/// </summary>
		public XmlNameTable NameTable
		{
			get { return _feedNameTable; }
		}

		/// <summary>
		/// NameTable.Get returns null for an unknown string and does not add it. This is true for
		/// the preloaded strings and for any string a reader sharing the table has already added.
		/// </summary>
		public bool Contains(string name)
		{
			return _feedNameTable.Get(name) != null;
		}

		/// <summary>
		/// Every property returns an object fixed in the constructor. Because the type is object,
		/// comparing one with a reader's string through == compares references, not characters.
		/// </summary>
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

		public object InternRss
		{
			get { return _internRss; }
		}

		public object InternRdf
		{
			get { return _internRdf; }
		}

		/// <summary>
		/// Kept apart from InternRdf: an element named "RDF" atomizes to this object, never to the
		/// lowercase one.
		/// </summary>
		public object InternRDF
		{
			get { return _internRDF; }
		}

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
		
		public object InternUri
		{
			get { return _internUri; }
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

		public object InternEnclosure
		{
			get { return _internEnclosure; }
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

		/// <summary>
		/// Differs from InternCommentRSS only in case, so code matching the element must test both
		/// objects.
		/// </summary>
		public object InternCommentRss
		{
			get { return _internCommentRss; }
		}

		public object InternCommentRSS
		{
			get { return _internCommentRSS; }
		}

		public object InternFeed
		{
			get { return _internFeed; }
		}

		public object InternEntry
		{
			get { return _internEntry; }
		}

		/// <summary>
		/// The two Atom namespaces are separate objects, so a check for Atom must compare against
		/// both InternNamespaceAtom03 and InternNamespaceAtom.
		/// </summary>
		public object InternNamespaceAtom03
		{
			get { return _internNamespaceAtom03; }
		}

		public object InternNamespaceAtom
		{
			get { return _internNamespaceAtom; }
		}

		public object InternTagLine
		{
			get { return _internTagLine; }
		}
		
		public object InternIssued
		{
			get { return _internIssued; }
		}

		public object InternUpdated
		{
			get { return _internUpdated; }
		}

		public object InternId
		{
			get { return _internId; }
		}

		public object InternContent
		{
			get { return _internContent; }
		}

		public object InternSummary
		{
			get { return _internSummary; }
		}

		public object InternName
		{
			get { return _internName; }
		}

		public object InternSubtitle
		{
			get { return _internSubtitle; }
		}
		
		/// <summary>
		/// The order of the Add calls does not matter. Each distinct string gets its own entry, and
		/// adding an equal string again would return the object already stored.
		/// </summary>
		public FeedNameTable()
		{
			_feedNameTable = new NameTable();
			
			_internEmptyString = _feedNameTable.Add(string.Empty); 
			// Each field stores the object Add returns, which is the instance kept in the table.
			// That instance, not any equal string, is what later reference comparisons match.
			_internNamespaceRss = _feedNameTable.Add("http://purl.org/rss/1.0/");
			_internNamespaceDc = _feedNameTable.Add("http://purl.org/dc/elements/1.1/");
			_internNamespaceDcTerms = _feedNameTable.Add("http://purl.org/dc/terms/");
			_internNamespaceContent = _feedNameTable.Add("http://purl.org/rss/1.0/modules/content/");
			_internNamespaceReqv = _feedNameTable.Add("http://purl.org/rss/1.0/modules/richequiv/");
			_internNamespaceRss09 = _feedNameTable.Add("http://my.netscape.com/rdf/simple/0.9/");
			_internNamespaceRss091 = _feedNameTable.Add("http://backend.userland.com/rss091");
			_internNamespaceRss092 = _feedNameTable.Add("http://backend.userland.com/rss092");
			_internNamespaceRss093 = _feedNameTable.Add("http://backend.userland.com/rss093");
			_internNamespaceUserlandRss20 = _feedNameTable.Add("http://backend.userland.com/rss2");
			_internNamespaceRss20 = _feedNameTable.Add("http://purl.org/rss/2.0/");
			_internNamespaceXhtml = _feedNameTable.Add("http://www.w3.org/1999/xhtml");
			_internNamespaceSlash = _feedNameTable.Add("http://purl.org/rss/1.0/modules/slash/");
			_internNamespaceWellFormedWeb = _feedNameTable.Add("http://wellformedweb.org/CommentAPI/");

			_internRss = _feedNameTable.Add("rss");
			_internRdf = _feedNameTable.Add("rdf");
			_internRDF = _feedNameTable.Add("RDF");
			_internBase = _feedNameTable.Add("base");
			_internItem = _feedNameTable.Add("item");
			_internImage = _feedNameTable.Add("image");
			_internChannel = _feedNameTable.Add("channel");
			_internTitle = _feedNameTable.Add("title");
			_internLink = _feedNameTable.Add("link");
			_internUrl = _feedNameTable.Add("url");
			_internUri = _feedNameTable.Add("uri");
			_internWidth = _feedNameTable.Add("width");
			_internHeight = _feedNameTable.Add("height");
			_internDescription = _feedNameTable.Add("description");
			_internGuid = _feedNameTable.Add("guid");
			_internIdentifier = _feedNameTable.Add("identifier");
			_internEncoded = _feedNameTable.Add("encoded");
			_internBody = _feedNameTable.Add("body");
			_internSubject = _feedNameTable.Add("subject");
			_internCategory = _feedNameTable.Add("category");
			_internDate = _feedNameTable.Add("date");
			// pubDate, skipHours and skipDays keep their mixed case, so only a name with exactly
			// this casing resolves to these objects.
			_internPubDate = _feedNameTable.Add("pubDate");
			_internModified = _feedNameTable.Add("modified");
			_internComments = _feedNameTable.Add("comments");
			_internEnclosure = _feedNameTable.Add("enclosure");
			_internSkipHours = _feedNameTable.Add("skipHours");
			_internSkipDays = _feedNameTable.Add("skipDays");
			_internHour = _feedNameTable.Add("hour");
			_internDay = _feedNameTable.Add("day");
			_internCreator = _feedNameTable.Add("creator");
			_internAuthor = _feedNameTable.Add("author");
			_internSource = _feedNameTable.Add("source");
			// Both spellings of the comment feed element are added, so either one atomizes to a
			// known object.
			_internCommentRss = _feedNameTable.Add("commentRss");
			_internCommentRSS = _feedNameTable.Add("commentRSS");

			// The Atom local names content and name are entries separate from the content module
			// namespace URI above, even though that URI contains the word content.
			_internFeed = _feedNameTable.Add("feed");
			_internEntry = _feedNameTable.Add("entry");
			_internNamespaceAtom03 = _feedNameTable.Add("http://purl.org/atom/ns#");
			_internNamespaceAtom = _feedNameTable.Add("http://www.w3.org/2005/Atom");
			_internTagLine = _feedNameTable.Add("tagline");
			_internIssued = _feedNameTable.Add("issued");
			_internUpdated = _feedNameTable.Add("updated");
			_internId = _feedNameTable.Add("id");
			_internContent = _feedNameTable.Add("content");
			_internSummary = _feedNameTable.Add("summary");
			_internName = _feedNameTable.Add("name");
			_internSubtitle = _feedNameTable.Add("subtitle");
		}

		/// <summary>
		/// Constructs and fills a new table on every call rather than returning a shared one. Names
		/// read through one instance's table are not guaranteed to match another instance's objects
		/// by reference.
		/// </summary>
		public static FeedNameTable getInstance()
		{
		    return new FeedNameTable();
		}
	}
}
