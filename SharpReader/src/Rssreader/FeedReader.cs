/*
 * Parses an RSS, RDF or Atom (0.3 or 1.0) XML document, read from a text reader or a stream, into
 * an RssFeedContents holding the feed's title, description, web page URL, image, skip schedule and
 * items. ReadFeed works out the format from the root element, then walks its children with one
 * forward-only XmlTextReader kept in a field that every private reader method moves forward.
 * Element and namespace names are compared by reference with interned strings from FeedNameTable,
 * whose name table the reader shares. The effective xml:base is passed down by value, so each
 * element's base applies only inside it. A running default date is passed by ref, so items that
 * carry no date still get distinct, descending timestamps.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using SharpReader.Log;
using SharpReader.Model;
using SharpReader.Util;

namespace SharpReader.Rssreader
{
	/// <summary>
	/// Keeps the state of one ReadFeed call in fields instead of parameters: the current reader,
	/// the contents being filled, the Atom feed author and an extra default namespace. _xmlReader
	/// and _feedContents are replaced on each call. _feedAuthor and _unknownDefaultNamespace are
	/// only ever assigned, never cleared, so a second ReadFeed on the same instance starts with
	/// whatever the first call left in them.
	/// </summary>
	public class FeedReader
	{
		/// <summary>
		/// Its NameTable is handed to every XmlTextReader created here. The object == comparisons
		/// throughout depend on the reader returning the same atomized string instances that the
		/// Intern properties hold.
		/// </summary>
		private FeedNameTable _feedNameTable = FeedNameTable.getInstance();

		private RssFeedContents _feedContents;

		/// <summary>
		/// Name taken from an Atom feed-level author element. ReadItem copies it only into items
		/// read after that element, so it does not reach entries that came before it in the
		/// document.
		/// </summary>
		private string _feedAuthor = null;

		/// <summary>
		/// Set once from the root element. It is checked again only when the root end tag is
		/// verified after the main loop.
		/// </summary>
		private FeedType _feedType;

		/// <summary>
		/// Result of GetAtomLinkOrEnclosure that tells the caller which field the returned href
		/// belongs in. Unknown means the ref link was left as it was.
		/// </summary>
		private enum AtomLinkType
		{
			Unknown,
			Link,
			Enclosure
		}

		/// <summary>
		/// Default namespace of an RSS root when it is none of the known RSS namespaces, and null
		/// otherwise. Every check that accepts the plain RSS namespaces also accepts this one, so
		/// unprefixed elements of such feeds are still recognized.
		/// </summary>
		private object _unknownDefaultNamespace;

		private static readonly log4net.ILog _logger =
			LogWrapper.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Caller-supplied URL. It is used as the starting base only if it parses as an absolute
		/// Uri.
		/// </summary>
		private string _baseUrl = null;

		/// <summary>
		/// Current reader. It is replaced by each public ReadFeed call and moved forward by every
		/// private method.
		/// </summary>
		private XmlTextReader _xmlReader;

		/// <summary>
		/// Matches one CDATA section at a time. The lazy .*? stops at the first ]]&gt;, so two
		/// sections in one string match separately, and Singleline lets a section span line breaks.
		/// </summary>
		private static readonly Regex CDATA_REGEX =
			new Regex(@"<!\[CDATA\[.*?\]\]>",
			RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Exact formats that ParseDate tries only after DateTime.Parse fails; ParseExact accepts a
		/// string that matches any entry. The list holds standard specifiers first, then ISO-style
		/// forms with and without seconds and offset, RFC 1123 forms with a one- or two-digit day
		/// and hour, and compact forms without separators.
		/// </summary>
		private static readonly string[] DATE_TIME_FORMATS = new string[]
			{
				// RFC 1123
				"r",
				"R",

				// sortable
				"s",
				"u",

				// Universal full
				"U",

				// General
				"g",

				// General (long time)
				"G",

				// Full
				"f",

				// Full (long time)
				"F",

				// additional types, for some reason these don't parse with the timezone
				"yyyy'-'MM'-'dd'T'HH':'mm", 
				"yyyy'-'MM'-'dd'T'HH':'mmzz", 
				"yyyy'-'MM'-'dd'T'HH':'mmzzzz", 
				"yyyy'-'MM'-'dd'T'HH':'mm':'ss", 
				"yyyy'-'MM'-'dd'T'HH':'mm':'sszz", 
				"yyyy'-'MM'-'dd'T'HH':'mm':'sszzzz", 

				// RFC 1123
				"ddd', 'd' 'MMM' 'yyyy' 'H':'mm':'ss' 'zzzz",   // Mon, 11 Aug 2003 1:51:02 -0400
				"ddd', 'd' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", 
				"ddd', 'dd' 'MMM' 'yyyy' 'H':'mm':'ss' 'zzzz", 
				"ddd', 'dd' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", 
				"d' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz",        // 1 Aug 2003 1:51:02 -0400
				"dd' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", 

				"MMMM' 'd', 'yyyy', 'HH':'mm' 'tt", 

				// RFC 822 variation for RDF (not an official one!)
				"yyyyMMdd'T'HHmmzz",
				"yyyyMMdd'T'HHmmzzzz",
				"yyyyMMdd'T'HHmm"
			};

		/// <summary>
		/// A fixed culture, so English day and month names and en-US patterns are used whatever the
		/// machine's culture.
		/// </summary>
		private static readonly IFormatProvider US_CULTURE = new CultureInfo("en-US");

		public FeedReader(string aBaseUrl)
		{
			_baseUrl = aBaseUrl;
		}

		/// <summary>
		/// Contents from the most recent ReadFeed call on this instance, or null before the first
		/// call.
		/// </summary>
		public RssFeedContents FeedContents
		{
			get { return _feedContents; }
		}

		#region Public methods

		/// <summary>
		/// Both overloads wrap the caller's input in a reader that uses the shared name table, then
		/// run the common parse. This code never closes the reader or the input it wraps.
		/// </summary>
		public RssFeedContents ReadFeed(TextReader textReader)
		{
			_xmlReader = new XmlTextReader(textReader, _feedNameTable.NameTable);
			return ReadFeed();
		}

		public RssFeedContents ReadFeed(Stream stream)
		{
			_xmlReader = new XmlTextReader(stream, _feedNameTable.NameTable);
			return ReadFeed();
		}
		#endregion

		#region private methods

		/// <summary>
		/// True for the empty namespace, the stored unknown default namespace and each listed RSS
		/// namespace. The comparisons are by reference, so a URI string that was not atomized in
		/// the shared name table would not match, even with equal text.
		/// </summary>
		private bool isStandardRssNamespace(object namespaceURI)
		{
			return (namespaceURI == _feedNameTable.InternEmptyString)
				|| (namespaceURI == _unknownDefaultNamespace)
				|| (namespaceURI == _feedNameTable.InternNamespaceRss)
				|| (namespaceURI == _feedNameTable.InternNamespaceRss09)
				|| (namespaceURI == _feedNameTable.InternNamespaceRss091)
				|| (namespaceURI == _feedNameTable.InternNamespaceRss092)
				|| (namespaceURI == _feedNameTable.InternNamespaceRss093)
				|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20)
				|| (namespaceURI == _feedNameTable.InternNamespaceRss20);
		}

		/// <summary>
		/// Reads the whole document. It identifies the format, walks the root's children and fills
		/// a fresh _feedContents, which it also returns. It throws IllegalDocumentTypeException for
		/// a root it cannot handle; problems deeper in the document are logged or skipped instead.
		/// </summary>
		private RssFeedContents ReadFeed()
		{
			// A null XmlResolver means external DTDs and entities are not fetched. Whitespace
			// nodes are kept, so the MoveToContent calls are what step over them.
			_xmlReader.XmlResolver = null;
			_xmlReader.WhitespaceHandling = WhitespaceHandling.All;

			try
			{
				// Moves to the root element. Any failure here, such as empty input or a malformed
				// prolog, is rethrown as IllegalDocumentTypeException with the original as the
				// inner exception.
				_xmlReader.MoveToContent();
			}
			catch (Exception failure)
			{
				throw new IllegalDocumentTypeException("Not a valid xml document", null, failure);
			}

			object namespaceURI = _xmlReader.NamespaceURI;
			object tagName = _xmlReader.LocalName;

			// RSS is chosen by the root's local name alone, in any namespace, with either
			// capitalization of RDF. A <feed> root must instead be in one of the two Atom
			// namespaces.
			if ((tagName == _feedNameTable.InternRss) 
				|| (tagName == _feedNameTable.InternRDF)
				|| (tagName == _feedNameTable.InternRdf))
			{
				_feedType = FeedType.RSS;
			}
			else if (tagName == _feedNameTable.InternFeed)
			{
				if (namespaceURI == _feedNameTable.InternNamespaceAtom)
				{
					_feedType = FeedType.ATOM1;
				}
				else if (namespaceURI == _feedNameTable.InternNamespaceAtom03)
				{
					string version = _xmlReader.GetAttribute("version");
					// An Atom 0.3 root needs version to be exactly "0.3". A missing attribute
					// gives null and is rejected too.
					if (version != "0.3")
						throw new IllegalDocumentTypeException(
							"Unsupported Atom version: " + version, 
							(string)tagName, null);
					_feedType = FeedType.ATOM03;
				}
				else
					throw new IllegalDocumentTypeException(
						"<feed> in unsupported namespace: " + namespaceURI, 
						(string)tagName, null);
			}
			else
				throw new IllegalDocumentTypeException(
					"Undefined root element: " + tagName, 
					(string)tagName, null);

			// An RSS root's default namespace that is not a known RSS one is kept so that its
			// elements are still read as RSS.
			string defaultNamespace = _xmlReader.LookupNamespace(string.Empty);
			// Applies only when the root declares a default namespace, and only for RSS feeds;
			// Atom feeds never set this field.
			if ((defaultNamespace != null) && (_feedType == FeedType.RSS) && !isStandardRssNamespace(defaultNamespace))
				_unknownDefaultNamespace = defaultNamespace;
            
			// A null, relative or malformed _baseUrl leaves the base null. The root's own xml:base
			// can still set an absolute base afterward.
			Uri xmlBase = null;
			try
			{
				xmlBase = new Uri(_baseUrl);
			}
			catch (Exception)
			{
				// Either _baseUrl is null or a relative URL
			}
			xmlBase = UpdateXmlBase(xmlBase);

			_feedContents = new RssFeedContents();

			// Running timestamp shared by ref with ReadChannel and ReadItem. Each item takes the
			// current value and then lowers it by one millisecond.
			DateTime defaultDate = DateTime.Now;

			// step over the root element
			_xmlReader.Read();
			_xmlReader.MoveToContent();

			// Walks the root's children until the root end tag, or until input runs out (NodeType
			// None). Item and image are accepted here as well as inside channel because RSS 1.0
			// places them beside channel rather than inside it.
			while ((_xmlReader.NodeType != XmlNodeType.EndElement) 
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				// Position recorded before the node is handled. When no branch consumes the node
				// (an unknown element, a namespace mismatch, an empty element, or a branch that
				// only reads attributes, such as an Atom link), the position stays the same and
				// Skip below moves past the node and its subtree; without it the loop would never
				// move on.
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;

				namespaceURI = _xmlReader.NamespaceURI;
				tagName = _xmlReader.LocalName;
				if (tagName == _feedNameTable.InternChannel)
				{
					if (isStandardRssNamespace(namespaceURI))
						ReadChannel(xmlBase, ref defaultDate);
				}
				else if (tagName == _feedNameTable.InternItem)
				{
					if (isStandardRssNamespace(namespaceURI))
					{
						RssItem item = ReadItem(xmlBase, ref defaultDate);
						if (item != null)
						{
							item.SetFeedContents(_feedContents);
							_feedContents.Items.Add(item);
						}
					}
				}
				else if (tagName == _feedNameTable.InternImage)
				{
					if (isStandardRssNamespace(namespaceURI))
						ReadImage(xmlBase);
				}
				else if (namespaceURI == _feedNameTable.InternNamespaceAtom03)
				{
					// Atom 0.3 feed children. Title and tagline are read as plain text. A link
					// with no rel, or rel="alternate", stores its href as-is, without xml:base
					// resolution, and each later matching link overwrites the earlier one.
					if (tagName == _feedNameTable.InternEntry)
					{
						RssItem item = ReadItem(xmlBase, ref defaultDate);
						if (item != null)
						{
							item.SetFeedContents(_feedContents);
							_feedContents.Items.Add(item);
						}
					}
					else if (tagName == _feedNameTable.InternTitle)
						_feedContents.Title = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternTagLine)
						_feedContents.Description = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternLink)
					{
						string rel = _xmlReader.GetAttribute("rel");
						if ((rel == null) || (rel == "alternate"))
							_feedContents.WebPageUrl = _xmlReader.GetAttribute("href");
					}
					else if (tagName == _feedNameTable.InternAuthor)
						_feedAuthor = ReadAtomAuthor();	
				}
				else if (namespaceURI == _feedNameTable.InternNamespaceAtom)
				{
					// Atom 1.0 feed children. Title and subtitle go through ReadAtomTextField,
					// which respects their type attribute, and links go through the selection rule
					// in GetAtomLinkOrEnclosure.
					if (tagName == _feedNameTable.InternEntry)
					{
						RssItem item = ReadItem(xmlBase, ref defaultDate);
						if (item != null)
						{
							item.SetFeedContents(_feedContents);
							_feedContents.Items.Add(item);
						}
					}
					else if (tagName == _feedNameTable.InternTitle)
						_feedContents.Title = ReadAtomTextField();
					else if (tagName == _feedNameTable.InternSubtitle)
						_feedContents.Description = ReadAtomTextField();
					else if (tagName == _feedNameTable.InternLink)
					{
						// The current URL is passed in so GetAtomLinkOrEnclosure can keep it when this link
						// is not a better match.
						string link = _feedContents.WebPageUrl;
						// Only a Link result changes the URL; an enclosure link at feed level is
						// dropped.
						if (GetAtomLinkOrEnclosure(ref link, xmlBase) == AtomLinkType.Link)
							_feedContents.WebPageUrl = link;
					}
					else if (tagName == _feedNameTable.InternAuthor)
						_feedAuthor = ReadAtomAuthor();
				}

				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			// The reader should now be on the root end tag. A different name is only logged, so
			// the contents read so far are still returned.
			tagName = _xmlReader.LocalName;
			if (_feedType == FeedType.RSS)
			{
				if ((tagName != _feedNameTable.InternRss)
					&& (tagName != _feedNameTable.InternRDF)
					&& (tagName != _feedNameTable.InternRdf))
					_logger.Error("Tag name was supposed to be 'rss' or 'RDF', but is '" 
						+ tagName + "'\n");
			}
			else if ((_feedType == FeedType.ATOM03) || (_feedType == FeedType.ATOM1))
			{
				if (tagName != _feedNameTable.InternFeed)
					_logger.Error("Tag name was supposed to be 'feed', but is '" 
						+ tagName + "'\n");
			}

			// If the input ended without a closing tag, NodeType is None and nothing more is read.
			if (_xmlReader.NodeType == XmlNodeType.EndElement)
				_xmlReader.Read(); // step over </rss>

			return _feedContents;
		}

		/// <summary>
		/// RSS 1.0 and Atom 1.0 may have the attribute "xml:base" specifying
		/// "a base URI other than the document's base URI for the purposes 
		/// of resolving relative URI references within the effective scope 
		/// of this attribute"
		/// </summary>
		/// <param name="currentXmlBase">
		/// the first non-null xmlBase found, else null
		/// </param>
		private Uri UpdateXmlBase(Uri currentXmlBase)
		{
			// Read while the reader is still on the element's start tag, so callers must call this
			// before stepping inside. A relative value is resolved against the inherited base:
			// with a base path of /news/ and xml:base "sports/", the result is /news/sports/. An
			// absolute value replaces the base. With no inherited base, only an absolute value
			// succeeds.
			String newXmlBaseStr = _xmlReader.GetAttribute("xml:base");

			// no xml:base on this element, so just use the one from 
			// element enclosing this one
			if (newXmlBaseStr == null)
				return currentXmlBase;

			try
			{
				if (currentXmlBase == null)
					return new Uri(newXmlBaseStr);
				else
					return new Uri(currentXmlBase, newXmlBaseStr);
			}

			catch (Exception failure)
			{
				_logger.Warn("Unable to create new xml:base '" + newXmlBaseStr 
					+ "' (existing base = '" + currentXmlBase + "'", failure);
				// On a malformed value the inherited base is kept, so one bad attribute does not
				// drop the base for the subtree.
				return currentXmlBase;
			}
		}

		private string GetAtomLink(string existingLinkValue, Uri xmlBase)
		{
			string rel = _xmlReader.GetAttribute("rel");
			if ((rel == null) || (rel == "alternate"))
			{
				// See http://www.atomenabled.org/developers/syndication/#link
				// for link selection algorithm
				string href = _xmlReader.GetAttribute("href");
				string type = _xmlReader.GetAttribute("type");
				if ((existingLinkValue.Length == 0)
					|| (type == "application/xhtml+xml")
					|| (type == "text/html")
					|| ((type == null) && (href != null)))
				{
					if (xmlBase == null)
						return href;
					else
					{
						try
						{
							return new Uri(xmlBase, href).ToString();
						}
						catch (Exception failure)
						{
							_logger.Warn("Unable to create Uri '" + href 
								+ "' (base = '" + xmlBase + "'", failure);
						}
					}
				}
			}

			return existingLinkValue;
		}

		/// <summary>
		/// Applies the Atom link choice to the ref link. An alternate link (rel missing or
		/// "alternate") replaces the current value when that value is empty, when its type is
		/// text/html or application/xhtml+xml, or when it has an href but no type. For example,
		/// once a link is set, a later alternate of type application/atom+xml is ignored and
		/// Unknown returned. rel="enclosure" with an href is returned as Enclosure. The href is
		/// resolved against xmlBase before it is stored.
		/// </summary>
		private AtomLinkType GetAtomLinkOrEnclosure(ref string link, Uri xmlBase)
		{
			string rel = _xmlReader.GetAttribute("rel");

			if ((rel == null) || (rel == "alternate"))
			{
				// See http://www.atomenabled.org/developers/syndication/#link
				// for link selection algorithm
				string href = _xmlReader.GetAttribute("href");
				string type = _xmlReader.GetAttribute("type");
				if ((link.Length == 0)
					|| (type == "application/xhtml+xml")
					|| (type == "text/html")
					|| ((type == null) && (href != null)))
				{
					link = mergeWithXmlBase(href, xmlBase);
					return AtomLinkType.Link;
				}
			}
			else if (rel == "enclosure")
			{
				string href = _xmlReader.GetAttribute("href");
				if (href != null)
				{
					link = mergeWithXmlBase(href, xmlBase);
					return AtomLinkType.Enclosure;
				}
			}
			return AtomLinkType.Unknown;
		}

		/// <summary>
		/// Resolves href against the base. With no base, or when building the Uri throws (the
		/// failure is logged), the raw href is returned unchanged.
		/// </summary>
		private static string mergeWithXmlBase(string href, Uri xmlBase)
		{
			if (xmlBase != null)
			{
				try
				{
					return new Uri(xmlBase, href).ToString();
				}
				catch (Exception failure)
				{
					_logger.Warn("Unable to create Uri '" + href 
						+ "' (base = '" + xmlBase + "'", failure);
				}
			}

			return href;
		}

		/// <summary>
		/// Reads RSS channel children into _feedContents. An empty &lt;channel/&gt; returns without
		/// moving the reader, and the caller's skip guard then steps past it. The base is updated
		/// before Read because xml:base sits on the start tag.
		/// </summary>
		private	void ReadChannel(Uri xmlBase, ref DateTime defaultDate)
		{
			if (_xmlReader.IsEmptyElement)
				return;

			xmlBase = UpdateXmlBase(xmlBase);
			
			_xmlReader.Read(); // step over the channel element...
			_xmlReader.MoveToContent();

			object tagName;
			while ((_xmlReader.NodeType != XmlNodeType.EndElement)
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;

				object namespaceURI = _xmlReader.NamespaceURI;
				tagName = _xmlReader.LocalName;

				// Items inside channel are handled the same way as those at the root. A null
				// result from an empty item is dropped; every other item is linked to the feed
				// contents and appended in document order.
				if (tagName == _feedNameTable.InternItem)
				{
					if (isStandardRssNamespace(namespaceURI))
					{
						RssItem item = ReadItem(xmlBase, ref defaultDate);
						if (item != null)
						{
							item.SetFeedContents(_feedContents);
							_feedContents.Items.Add(item);
						}
					}
				}
				else if (tagName == _feedNameTable.InternTitle)
				{
					if (isStandardRssNamespace(namespaceURI))
						_feedContents.Title = ReadTagContentsSafe(false);
				}
				else if (tagName == _feedNameTable.InternDescription)
				{
					if (isStandardRssNamespace(namespaceURI))
						_feedContents.Description = ReadTagContentsSafe(false);
				}
				else if (tagName == _feedNameTable.InternLink)
				{
					// The channel link text is stored as-is, without xml:base resolution.
					if (isStandardRssNamespace(namespaceURI))
						_feedContents.WebPageUrl = ReadTagContentsSafe(false);
				}
				else if (tagName == _feedNameTable.InternImage)
				{
					if (isStandardRssNamespace(namespaceURI))
						ReadImage(xmlBase);
				}
				else if (tagName == _feedNameTable.InternSkipHours)
				{
					if (isStandardRssNamespace(namespaceURI))
						_feedContents.SkipHours = ReadSkipHours();
				}
				else if (tagName == _feedNameTable.InternSkipDays)
				{
					if (isStandardRssNamespace(namespaceURI))
						_feedContents.SkipDays = ReadSkipDays();
				}

				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			tagName = _xmlReader.LocalName;
			// A mismatched end tag is only logged, and the caller continues from wherever the
			// reader is.
			if (tagName != _feedNameTable.InternChannel)
				_logger.Error("Tag name was supposed to be 'channel', but is '" 
					+ tagName + "'\n");

			if (_xmlReader.NodeType == XmlNodeType.EndElement)
				_xmlReader.Read(); // step over </channel>
		}

		/// <summary>
		/// Collects hour children into a sorted array. Values outside 0 to 23, or not integers, are
		/// logged and dropped, and duplicates are kept: hours 23, 5, 24, 5 give [5, 5, 23]. Hour
		/// elements match by local name in any namespace. An empty element gives an empty array.
		/// </summary>
		private int[] ReadSkipHours()
		{
			if (_xmlReader.IsEmptyElement)
				return new int[0];

			ArrayList skipHoursList = new ArrayList(24);

			_xmlReader.Read(); // step over the skipHours open element...
			_xmlReader.MoveToContent();

			while ((_xmlReader.NodeType != XmlNodeType.EndElement)
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;

				object tagName = _xmlReader.LocalName;
				if (tagName == _feedNameTable.InternHour)
				{
					// ReadTagContents leaves the reader past </hour>, so the guard below does not
					// skip a second time.
					string hourStr = ReadTagContents(false);
					try
					{
						int hour = Convert.ToInt32(hourStr);
						if ((hour >= 0) && (hour <= 23))
							skipHoursList.Add(hour);
						else
							_logger.Warn("SkipHours value of " + hour + " is out of range");
					}
					catch (Exception failure)
					{
						_logger.Warn("Unable to parse skipHours value of " 
							+ hourStr + "\n" + failure);
					}
				}

				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			object endTagName = _xmlReader.LocalName;
			if (endTagName != _feedNameTable.InternSkipHours)
				_logger.Error("Tag name was supposed to be 'skipHours', but is '" 
					+ endTagName + "'\n");

			if (_xmlReader.NodeType == XmlNodeType.EndElement)
				_xmlReader.Read(); // step over </skipHours>

			int[] result = (int[])skipHoursList.ToArray(typeof(int));
			Array.Sort(result);
			return result;
		}

		/// <summary>
		/// Collects day children whose text is an English day name, in any letter case; unknown
		/// names are logged and dropped. The result is sorted by DayOfWeek value, which puts Sunday
		/// first: "Saturday" then "sunday" gives [Sunday, Saturday].
		/// </summary>
		private DayOfWeek[] ReadSkipDays()
		{
			if (_xmlReader.IsEmptyElement)
				return new DayOfWeek[0];

			ArrayList skipDaysList = new ArrayList(7);

			_xmlReader.Read(); // step over the skipDays open element...
			_xmlReader.MoveToContent();

			while ((_xmlReader.NodeType != XmlNodeType.EndElement)
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;

				object tagName = _xmlReader.LocalName;
				if (tagName == _feedNameTable.InternDay)
				{
					string dayStr = ReadTagContents(false);

					// this could be sped up a little by a hashtable
					switch(dayStr.ToLower())
					{
						case "monday":
							skipDaysList.Add(DayOfWeek.Monday);
							break;
						case "tuesday":
							skipDaysList.Add(DayOfWeek.Tuesday);
							break;
						case "wednesday":
							skipDaysList.Add(DayOfWeek.Wednesday);
							break;
						case "thursday":
							skipDaysList.Add(DayOfWeek.Thursday);
							break;
						case "friday":
							skipDaysList.Add(DayOfWeek.Friday);
							break;
						case "saturday":
							skipDaysList.Add(DayOfWeek.Saturday);
							break;
						case "sunday":
							skipDaysList.Add(DayOfWeek.Sunday);
							break;
						default:
							_logger.Warn("Unknown SkipDay: " + dayStr);
							break;
					}
				}

				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			object endTagName = _xmlReader.LocalName;
			if (endTagName != _feedNameTable.InternSkipDays)
				_logger.Error("Tag name was supposed to be 'skipDays', but is '" 
					+ endTagName + "'\n");

			if (_xmlReader.NodeType == XmlNodeType.EndElement)
				_xmlReader.Read(); // step over </skipDays>

			DayOfWeek[] result = (DayOfWeek[])skipDaysList.ToArray(typeof(DayOfWeek));
			Array.Sort(result);
			return result;
		}

		/// <summary>
		/// Reads an RSS image into a new FeedImage. Width and height are kept as text, not parsed.
		/// The image is assigned only at the end, so a later image element replaces an earlier one,
		/// while an empty &lt;image/&gt; leaves any existing image untouched.
		/// </summary>
		private	void ReadImage(Uri xmlBase)
		{
			if (_xmlReader.IsEmptyElement)
				return;

			xmlBase = UpdateXmlBase(xmlBase);

            FeedImage imgData = new FeedImage();
			_xmlReader.Read(); // step over the image element...
			_xmlReader.MoveToContent();

			object tagName;
			while ((_xmlReader.NodeType != XmlNodeType.EndElement) 
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;
				
				object namespaceURI = _xmlReader.NamespaceURI;
				tagName = _xmlReader.LocalName;
                
                if (isStandardRssNamespace(namespaceURI))
                {
					if (tagName == _feedNameTable.InternTitle)
						imgData.Title = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternUrl)
						imgData.Url = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternLink)
						imgData.Link = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternWidth)
						imgData.Width = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternHeight)
						imgData.Height = ReadTagContentsSafe(false);
					else if (tagName == _feedNameTable.InternDescription)
						imgData.Description = ReadTagContentsSafe(false);
                }
                
				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			tagName = _xmlReader.LocalName;
			if (tagName != _feedNameTable.InternImage)
				_logger.Error("Tag name was supposed to be 'image', but is '" 
					+ tagName + "'\n");

			if (_xmlReader.NodeType == XmlNodeType.EndElement)
				_xmlReader.Read(); // step over </image>

            _feedContents.Image = imgData;
		}

		/// <summary>
		/// Returns the text of a name child in either Atom namespace; the last one wins. It returns
		/// "" for an empty element or when no name is present. Other children, such as email, are
		/// stepped over by the guard.
		/// </summary>
		private string ReadAtomAuthor()
		{
			if (_xmlReader.IsEmptyElement)
				return "";

			_xmlReader.Read(); // step over the author element...
			_xmlReader.MoveToContent();

			object tagName;
			string authorName = "";
			while ((_xmlReader.NodeType != XmlNodeType.EndElement) 
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;
				
				object namespaceURI = _xmlReader.NamespaceURI;
				tagName = _xmlReader.LocalName;
				if ((namespaceURI == _feedNameTable.InternNamespaceAtom03)
					|| (namespaceURI == _feedNameTable.InternNamespaceAtom))
				{
					if (tagName == _feedNameTable.InternName)
						authorName = ReadTagContentsSafe(false);
				}

				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			tagName = _xmlReader.LocalName;
			if (tagName != _feedNameTable.InternAuthor)
				_logger.Error("Tag name was supposed to be 'author', but is '" 
					+ tagName + "'\n");

			if (_xmlReader.NodeType == XmlNodeType.EndElement)
				_xmlReader.Read(); // step over </author>

			return authorName;
		}

		/// <summary>
		/// Takes the element's inner markup with ReadInnerXml, which also moves the reader past the
		/// end tag, and trims it. Non-XHTML text has its entities resolved outside CDATA, while
		/// CDATA content is kept literally; XHTML stays as markup. An empty element returns ""
		/// without moving the reader, so callers rely on their skip guard.
		/// </summary>
		private string ReadTagContents(bool isXHtml)
		{
			// for the punk who puts a bunch of white space in an attribute...
			if (_xmlReader.IsEmptyElement)
				return string.Empty;

			// this handles CDATA, returns Inner XML
			string contents = _xmlReader.ReadInnerXml().Trim();

			if (isXHtml)
			{
				// XHTML is kept as markup. Only &apos; is turned back into a quote.
				contents = contents.Replace("&apos;", "'");
			}
			else
			{
				// Example: "a &amp; <![CDATA[<b>]]> c" becomes "a & <b> c". Entities are resolved
				// only outside the CDATA section, and its contents stay literal.
				Match match = CDATA_REGEX.Match(contents);
				if (!match.Success)
				{
					// entire string is escaped text
					contents = MLHelper.ResolveXmlEntities(contents);
				}
				else
				{
					// need to resolve XML entities outside CDATA sections, leave CDATA sections as-is
					StringBuilder builder = new StringBuilder(contents.Length);
					// Index just past the previous CDATA match. The escaped text between matches,
					// and after the last one, is what gets entity-resolved.
					int lastIndex = 0;
					while (match.Success)
					{
						if (match.Index > lastIndex)
						{
							string escaped = contents.Substring(lastIndex, match.Index - lastIndex);
							builder.Append(MLHelper.ResolveXmlEntities(escaped));
						}

						string cdata = match.ToString();
						// Removes the 9-character "<![CDATA[" prefix and the 3-character "]]>"
						// suffix: "<![CDATA[<b>]]>" has length 15, so Substring(9, 3) gives "<b>".
						builder.Append(cdata.Substring(9, cdata.Length - 12));

						lastIndex = match.Index + match.Length;
						match = match.NextMatch();
					}

					if (contents.Length > lastIndex)
					{
						string escaped = contents.Substring(lastIndex, contents.Length - lastIndex);
						builder.Append(MLHelper.ResolveXmlEntities(escaped));
					}

					// Trimmed again because CDATA content at either end may start or end with
					// whitespace that the first Trim could not reach while it was still inside the
					// section.
					contents = builder.ToString().Trim();
				}	
			}

			// normalize line-breaks
			contents = FixLineBreaks(contents);

			return contents;
		}

		private string ReadTagContentsSafe(bool isXHtml)
		{
			// The variant used for most displayed fields. Guids, dates, hours, days, comment
			// counts, source names and commentRss are read through the unfiltered ReadTagContents.
			return MLHelper.RemoveDangerousTags(ReadTagContents(isXHtml));
		}

		private string FixLineBreaks(string str)
		{
			// "\r\n" is replaced first so it becomes one "\n", not two: "a\r\nb\rc" becomes
			// "a\nb\nc".
			return str.Replace("\r\n", "\n").Replace("\r", "\n");
		}

		/// <summary>
		/// Reads one RSS item or Atom entry into a new RssItem, or returns null for an empty
		/// element. Each child is dispatched by local name, then by namespace. A later element of
		/// the same kind usually overwrites the earlier one; the exceptions are the
		/// description-type fields, dc:identifier and the set-like subjects and enclosures.
		/// </summary>
		private RssItem ReadItem(Uri xmlBase, ref DateTime defaultDate)
		{
            // for the punk who puts a bunch of white space in an attribute...
			if (_xmlReader.IsEmptyElement)
				return null;

			xmlBase = UpdateXmlBase(xmlBase);

			// we'll use the end element contents to verify we end at the proper place
			object endElement = _xmlReader.LocalName;
			_xmlReader.Read(); // step over the start element...
			_xmlReader.MoveToContent();

            RssItem item = new RssItem();
			item.IsNew = true;  // oui, mon ami!
			object tagName;
			while ((_xmlReader.NodeType != XmlNodeType.EndElement) 
				&& (_xmlReader.NodeType != XmlNodeType.None))
			{
				int startLine = _xmlReader.LineNumber;
				int startPos = _xmlReader.LinePosition;
				
				tagName = _xmlReader.LocalName;
				object namespaceURI = _xmlReader.NamespaceURI;
				if (tagName == _feedNameTable.InternTitle)
				{
					if (isStandardRssNamespace(namespaceURI) 
						|| (namespaceURI == _feedNameTable.InternNamespaceAtom03))
						item.Title = ReadTagContentsSafe(false);
					else if (namespaceURI == _feedNameTable.InternNamespaceAtom)
						item.Title = ReadAtomTextField();
				}
				else if (tagName == _feedNameTable.InternLink)
				{
					// RSS link text replaces any earlier link, including one copied from a
					// permalink guid.
					if (isStandardRssNamespace(namespaceURI))
						item.Link = ReadTagContentsSafe(false);
					else if (namespaceURI == _feedNameTable.InternNamespaceAtom03)
					{
						string rel = _xmlReader.GetAttribute("rel");
						// In an Atom 0.3 entry, only rel exactly "alternate" counts; a missing
						// rel, which the feed-level Atom 0.3 link accepts, is ignored here.
						if (rel == "alternate")
							item.Link = _xmlReader.GetAttribute("href");
					}
					else if (namespaceURI == _feedNameTable.InternNamespaceAtom)
					{
						// The link taken so far is passed in, so a later alternate replaces it
						// only when GetAtomLinkOrEnclosure prefers it.
						string link = item.Link;
						switch (GetAtomLinkOrEnclosure(ref link, xmlBase))
						{
							case AtomLinkType.Link:
								item.Link = link;
								break;
							case AtomLinkType.Enclosure:
								item.EnclosureURLs.Add(link);
								break;
						}
					}
				}
				else if (tagName == _feedNameTable.InternGuid)
				{
					if (isStandardRssNamespace(namespaceURI))
					{
						// isPermaLink defaults to true, and only the exact value "false" turns it
						// off. The attribute is read before ReadTagContents, which moves the
						// reader past the element. When no link has been seen yet, a permalink
						// guid also becomes the link.
						bool isPermaLink = ("false" != _xmlReader.GetAttribute("isPermaLink"));
						string guid = ReadTagContents(false);
						bool assignGuidToLink = (item.Link.Length == 0) && isPermaLink;
						item.Guid = new RssGuid(guid, isPermaLink);
						if (assignGuidToLink)
							item.Link = MLHelper.RemoveDangerousTags(guid);
					}
				}
				else if (tagName == _feedNameTable.InternId)
				{
					if ((namespaceURI == _feedNameTable.InternNamespaceAtom03)
						|| (namespaceURI == _feedNameTable.InternNamespaceAtom))
					{
						string guid = ReadTagContents(false);
						// Atom ids are never treated as permalinks and never become the link.
						item.Guid = new RssGuid(guid, false);
					}
				}
				else if (tagName == _feedNameTable.InternIdentifier)
				{
					// for now, only accept DC id for id if we don't already have a guid
					if ((namespaceURI == _feedNameTable.InternNamespaceDc)
						&& (item.Guid == null))
					{
						string guid = ReadTagContents(false);
						item.Guid = new RssGuid(guid, false);
					}
				}
				else if (tagName == _feedNameTable.InternDescription)
				{
					// The order of elements matters. With a description followed by
					// content:encoded, the encoded text wins. With encoded first, the later RSS
					// description is skipped because Description is no longer empty. The
					// InternNamespaceReqv description always overwrites.
					if (namespaceURI == _feedNameTable.InternNamespaceReqv)
						item.Description = ReadTagContentsSafe(false);
					else if (isStandardRssNamespace(namespaceURI))
					{
						// we might have encoded content that overrides this one, 
						// so only replace if we haven't yet gotten a description
						if (item.Description.Length == 0)
							item.Description = ReadTagContentsSafe(false);
					}
				}
				else if (tagName == _feedNameTable.InternEncoded)
				{
					// content:encoded overwrites any description unconditionally, as does the
					// XHTML body below.
					if (namespaceURI == _feedNameTable.InternNamespaceContent)
						item.Description = ReadTagContentsSafe(false);
				}
				else if (tagName == _feedNameTable.InternBody)
				{
					if (namespaceURI == _feedNameTable.InternNamespaceXhtml)
					{
						// xhtml content
						item.Description = ReadTagContentsSafe(true);
					}
				}
				else if (tagName == _feedNameTable.InternContent)
				{
					if (namespaceURI == _feedNameTable.InternNamespaceAtom03)
					{
						// A missing mode, or "xml", means inline XHTML kept as markup. A missing
						// type, or text/plain, also deactivates tags. mode="escaped" with
						// type="text/html" resolves entities and keeps the tags.
						string mode = _xmlReader.GetAttribute("mode");
						string type = _xmlReader.GetAttribute("type");
						bool isXHtml = (mode == null) || (mode == "xml");
						string description = ReadTagContentsSafe(isXHtml);
						if ((type == null) || (type == "text/plain"))
							description = MLHelper.DeactivateTags(description);
						item.Description = description;
					}
					else if (namespaceURI == _feedNameTable.InternNamespaceAtom)
					{
						// Only Atom 1.0 content records the effective base on the item; titles and
						// summaries do not.
						item.Description = ReadAtomTextField();
						if (xmlBase != null)
							item.XmlBase = xmlBase.ToString();
					}
				}
				else if (tagName == _feedNameTable.InternSummary)
				{
					// only use atom summary if we don't already have a description
					if (item.Description.Length == 0)
					{
						if (namespaceURI == _feedNameTable.InternNamespaceAtom03)
							item.Description = ReadTagContentsSafe(false);
						else if (namespaceURI == _feedNameTable.InternNamespaceAtom)
							item.Description = ReadAtomTextField();
					}
				}
				else if (tagName == _feedNameTable.InternSubject)
				{
					if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss) 
						|| (namespaceURI == _feedNameTable.InternNamespaceDc)
						|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20)
						|| (namespaceURI == _feedNameTable.InternNamespaceRss20))
					{
						string category = ReadTagContentsSafe(false);
						// Subjects are deduplicated by exact string, so "News" and "news" are both
						// kept.
						if (!item.Subject.Contains(category))
							item.Subject.Add(category);
					}
				}
				else if (tagName == _feedNameTable.InternCategory)
				{
					if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss) 
						|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20)
						|| (namespaceURI == _feedNameTable.InternNamespaceRss20)) 
					{
						string category = ReadTagContentsSafe(false);
						if (!item.Subject.Contains(category))
							item.Subject.Add(category);
					}
					else if (namespaceURI == _feedNameTable.InternNamespaceAtom)
					{
						// label is preferred over term when both are present.
						string category = _xmlReader.GetAttribute("label");
						if (category == null)
							category = _xmlReader.GetAttribute("term");
						
						if (!item.Subject.Contains(category))
							item.Subject.Add(category);
					}
				}
				else if (tagName == _feedNameTable.InternDate)
				{
					if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceDc))
					{
						// Each recognized date element (dc or plain date, Atom 0.3 issued, Atom
						// 1.0 updated, dcterms modified, RSS pubDate) sets PubDate. The last one
						// that parses wins. A FormatException is logged and leaves any earlier
						// date and flag as they were.
						string date = ReadTagContents(false);
						try 
						{
							item.PubDate = ParseDate(date);
							item.IsDateFromFeed = true;
						}
						catch (FormatException) 
						{
							_logger.Error("Unable to parse date '" + date + "'");
						}
					}
				}
				else if (tagName == _feedNameTable.InternIssued)
				{
					// atom uses "issued" for published timestamp
					if (namespaceURI == _feedNameTable.InternNamespaceAtom03)
					{
						string date = ReadTagContents(false);
						try 
						{
							item.PubDate = ParseDate(date);
							item.IsDateFromFeed = true;
						}
						catch (FormatException) 
						{
							_logger.Error("Unable to parse date '" + date + "'");
						}
					}
				}
				else if (tagName == _feedNameTable.InternUpdated)
				{
					if (namespaceURI == _feedNameTable.InternNamespaceAtom)
					{
						string date = ReadTagContents(false);
						try 
						{
							item.PubDate = ParseDate(date);
							item.IsDateFromFeed = true;
						}
						catch (FormatException) 
						{
							_logger.Error("Unable to parse date '" + date + "'");
						}
					}
				}
				else if (tagName == _feedNameTable.InternModified)
				{
					if (namespaceURI == _feedNameTable.InternNamespaceDcTerms)
					{
						string date = ReadTagContents(false);
						try 
						{
							item.PubDate = ParseDate(date);
							item.IsDateFromFeed = true;
						}
						catch (FormatException) 
						{
							_logger.Error("Unable to parse date '" + date + "'");
						}
					}
				}
				else if (tagName == _feedNameTable.InternPubDate)
				{
					// pubDate is specified in RSS 2.0
					if (isStandardRssNamespace(namespaceURI))
					{
						string date = ReadTagContents(false);
						try 
						{
							item.PubDate = ParseDate(date);
							item.IsDateFromFeed = true;
						}
						catch (FormatException) 
						{
							_logger.Error("Unable to parse date '" + date + "'");
						}
					}
				}
				else if (tagName == _feedNameTable.InternComments)
				{
					if (namespaceURI == _feedNameTable.InternNamespaceSlash)
					{
						string commentsStr = ReadTagContents(false);
						try
						{
							// Int32.Parse uses the current culture. Any failure is logged, and the
							// count is left unchanged.
							item.NumberOfComments = Int32.Parse(commentsStr);
						}
						catch (Exception)
						{
							_logger.Error("Unable to convert slash:comments '" 
								+ commentsStr + "' to an int");
						}
					}
					else if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss) 
						|| (namespaceURI == _feedNameTable.InternNamespaceDc) 
						|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss20))
						item.CommentsUrl = ReadTagContentsSafe(false);
				}
				else if (tagName == _feedNameTable.InternEnclosure)
				{
					if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss) 
						|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss20))
					{
						// the URL is an attribute of the enclosure element itself
						string url = _xmlReader.GetAttribute("url");
						if (url != null)
							item.EnclosureURLs.Add(url);
					}
				}
				else if (tagName == _feedNameTable.InternCreator)
				{
					// RDF
					if (namespaceURI == _feedNameTable.InternNamespaceDc)
						item.Author = ReadTagContentsSafe(false);
				}
				else if (tagName == _feedNameTable.InternAuthor)
				{
					// RSS 0.91, 0.92, 0.93, 0.94, 2.0 specify author as email
					if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss) 
						|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss20))
						item.Author = ReadTagContentsSafe(false);
					else if ((namespaceURI == _feedNameTable.InternNamespaceAtom03) || (namespaceURI == _feedNameTable.InternNamespaceAtom))
						item.Author = ReadAtomAuthor();
				}
				else if (tagName == _feedNameTable.InternSource)
				{
					if ((namespaceURI == _feedNameTable.InternEmptyString)
						|| (namespaceURI == _unknownDefaultNamespace) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss) 
						|| (namespaceURI == _feedNameTable.InternNamespaceUserlandRss20) 
						|| (namespaceURI == _feedNameTable.InternNamespaceRss20))
					{
						// url is read before ReadTagContents moves the reader past the element; it
						// is null when the attribute is absent.
						string url = _xmlReader.GetAttribute("url");
						string name = ReadTagContents(false);
						item.Source = new RssSource(url, name);
					}
				}
				else if ((tagName == _feedNameTable.InternCommentRss)
					|| (tagName == _feedNameTable.InternCommentRSS))
				{
					// Both capitalizations are accepted, but only in the
					// InternNamespaceWellFormedWeb namespace, and the text is stored unfiltered.
					if (namespaceURI == _feedNameTable.InternNamespaceWellFormedWeb)
						item.CommentRss = ReadTagContents(false);
				}

				// we don't want to abort if the unexpected happened--just 
				// skip it and keep trying to parse
				if ((_xmlReader.LineNumber == startLine) 
					&& (_xmlReader.LinePosition == startPos))
				{
					_xmlReader.Skip();
				}
			}

			// Three items read in a row at time T get ParseDate T, T-1ms and T-2ms, and undated
			// items also take that value as PubDate. Dated items still use up a step, so ParseDate
			// stays distinct and decreasing in document order.
			item.ParseDate = defaultDate;
			defaultDate = defaultDate.AddMilliseconds(-1);
			if (!item.IsDateFromFeed)
				item.PubDate = item.ParseDate;

			// A feed author is used only when the item's own author is empty and an Atom feed
			// author was read before this item.
			if ((item.Author.Length == 0) && (_feedAuthor != null))
				item.Author = _feedAuthor;
			
			tagName = _xmlReader.LocalName;
			if (tagName != endElement)
				_logger.Error("Tag name was supposed to be '" + endElement 
					+ "', but is '" + tagName + "'\n");

			// Reader sits on the item or entry end tag; stepping over it lets the caller's guard
			// see that the position has moved.
			if (_xmlReader.NodeType == XmlNodeType.EndElement)
			{
				// step over end element for <item>
				_xmlReader.Read();
			}

			return item;
		}

		private string ReadAtomTextField()
		{
			string type = _xmlReader.GetAttribute("type");
			bool isText = ((type == null) || (type == "text"));
			bool isHtml = (type == "html");
			bool isXHtml = (type == "xhtml");
			bool isBase64 = false;
			if (!isText && !isHtml && !isXHtml)
			{
				// type cannot be null here, because a null type was already classed as text.
				string loweredType = type.ToLower();
				isXHtml = loweredType.EndsWith("+xml") || loweredType.EndsWith("/xml");
				isHtml = loweredType == "text/html";
				isText = !isHtml && loweredType.StartsWith("text/");
				isBase64 = !isXHtml && !isHtml && !isText;
			}

			string contents;
			if (isBase64)
			{

				// ReadInnerXml is still called, so the reader moves past the element even though
				// its content is discarded.
				string xmlContent = _xmlReader.ReadInnerXml(); 
				_logger.Debug("Encountered base64 type '" + type 
					+ "' - content = '" + xmlContent + "'");
				contents = "Content type '" + type + "' is not supported by SharpReader";
				isText = true;
			}
			else
				contents = ReadTagContentsSafe(isXHtml);

			if (isText)
				contents = MLHelper.DeactivateTags(contents);

			return contents;
		}

		/// <summary>
		/// Parses in three stages: DateTime.Parse with en-US, then ParseExact against
		/// DATE_TIME_FORMATS, then a retry for eight US zone abbreviations. For example, a string
		/// ending "10:00:00 EDT" fails both parses; its last four characters " EDT" give offset 4,
		/// it is re-parsed ending in " GMT", and 4 hours are added, giving the instant 14:00 GMT.
		/// </summary>
		public static DateTime ParseDate(string dateString)
		{
			try
			{
				// first, try to simply parse the string
				// The DateTime.Parse() method has a bug in that it will throw
				// an exception of "String not recognized..." if there is a
				// long form timezone mimatch.  For example, if you've configured
				// your system to type "EST", but the date string has "EDT", it will
				// throw an exception.
				return DateTime.Parse(dateString, US_CULTURE, 
					DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite);
			}
			catch (FormatException)
			{
				//we failed, so try out the special formats
				try
				{
					return DateTime.ParseExact(dateString, DATE_TIME_FORMATS, US_CULTURE, 
						DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite);
				}
				catch (FormatException failure)
				{
					// fall back on trying to handle the most common long-form timezones
					if (dateString.Length > 5)
					{
						// The last four characters include the leading space, so the abbreviation
						// must stand as a separate word after the time. Strings of 5 characters or
						// fewer rethrow the original FormatException.
						string timeZone = dateString.Substring(dateString.Length - 4).ToUpper();
						double utcOffset;
						switch (timeZone)
						{
								// US timezones
							case " EST":
								utcOffset = 5.0;
								break;
							case " CST":
								utcOffset = 6.0;
								break;
							case " MST":
								utcOffset = 7.0;
								break;
							case " PST":
								utcOffset = 8.0;
								break;
							case " EDT":
								utcOffset = 4.0;
								break;
							case " CDT":
								utcOffset = 5.0;
								break;
							case " MDT":
								utcOffset = 6.0;
								break;
							case " PDT":
								utcOffset = 7.0;
								break;
							default:
								throw failure;
						}

						// The recursive call cannot loop: " GMT" is not in the switch, so if this
						// string also fails, the inner call rethrows.
						string dateStringWithCanonicalTimeZone = dateString.Substring(0, dateString.Length - 4) + " GMT";
						DateTime result = ParseDate(dateStringWithCanonicalTimeZone);
						// A string with a GMT designator parses to the local-time equivalent of
						// that instant, so adding the zone's hours behind UTC shifts it to the
						// instant the original string named.
						return result.AddHours(utcOffset);
					}
					else
						throw failure;
				}
			}
		}
		#endregion
	}
}
