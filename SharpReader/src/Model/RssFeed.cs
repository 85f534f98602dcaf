/*
 * Represents one subscribed feed. It schedules staggered timed downloads, fetches the feed through
 * AsyncWebRequest, parses the bytes on a shared background worker, and merges the parsed items
 * into the items it already holds, so that existing item objects and items that dropped out of the
 * feed survive. A refresh starts in RefreshContents and ends either in WebRequestComplete then
 * LoadFeedData, or in WebRequestException. Both end paths clear _inRefresh, which blocks
 * overlapping refreshes, and turn failures into an error item kept at index 0. Contents are cached
 * as XML files named after the URL, and the Url setter and RemoveCacheFile only touch those files
 * once LoadContents or SaveContents has set _cacheDirectory. Static events report queueing, start,
 * completion, failure and credential requests for every feed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using SharpReader.IO;
using SharpReader.Rssreader;
using SharpReader.Util;
using System.ComponentModel;
using SharpReader.Log;
using System.Web;
using System.Security.Cryptography;
using SharpReader.Blogsphere;

namespace SharpReader.Model
{
	public class RssFeed : RssFeedNode
	{
		/// <summary>
		/// Upper bound on the cache file name length; GetFeedSaveFileName shortens longer names
		/// with a hash so the result is exactly this long.
		/// </summary>
		private const int MAX_FILE_LENGTH = 128;
		
		private static readonly ILog _logger = LogWrapper.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Used for parsing RSS XML feeds
		/// </summary>
		private static Worker _feedParseWorker 
			= new Worker(DuplicateTaskHandling.All, ThreadPriority.BelowNormal);
		/// <summary>
		/// One serializer shared by all feeds to read and write their cached RssFeedContents files.
		/// </summary>
		private static readonly XmlSerializer _xmlSerializer 
			= new XmlSerializer(typeof(RssFeedContents));
		/// <summary>
		/// Shared random source used only to stagger refresh intervals and the short startup delay.
		/// </summary>
		private static Random random = new Random();

		/// <summary>
		/// Matches each &lt;link ...&gt; element up to its first '&gt;' in either case;
		/// FindRssFeedUrl then reads its rel, type and href attributes.
		/// </summary>
		private static readonly Regex HTML_LINK_TAGS_REGEX
			= new Regex(@"<link\s[^>]*>", RegexOptions.Singleline|RegexOptions.Compiled|RegexOptions.IgnoreCase);

		private string _url;
		/// <summary>
		/// Created on first access by the Contents getter and replaced wholesale by MergeContents
		/// and LoadContents.
		/// </summary>
		private RssFeedContents _contents = null;
		/// <summary> Time that last refresh was initiated (vs LastTried which is set
		/// if we receive a http 304 Not Modified in response) </summary>
		private DateTime _lastRefresh = DateTime.MinValue;
		/// <summary>
		/// Set when a request is sent and cleared in the finally blocks of LoadFeedData and
		/// WebRequestException, so RefreshContents refuses to start a second request while one is
		/// outstanding.
		/// </summary>
		private bool _inRefresh = false;
		/// <summary>
		/// Created by UpdateRefreshTimer and disposed there when the effective interval is zero or
		/// below.
		/// </summary>
		private System.Threading.Timer _refreshTimer = null;
		/// <summary>
		/// Prefixes file names by plain string concatenation, so it must end with a path separator.
		/// </summary>
		private string _cacheDirectory = null;
		/// <summary>
		/// True once a non-null contents object has passed through the Contents setter;
		/// LoadFeedData only looks for a feed link inside an HTML page while this is false.
		/// </summary>
		private bool _hasContents = false;
		/// <summary>
		/// Server validators passed to CreateWebRequest with each request; the Url setter clears
		/// both because they belong to the old address.
		/// </summary>
		private string _lastModified = "";
		private string _eTag = "";
		private string _authUserName = null;
		private string _authPasswordEncrypted = null;
		/// <summary>
		/// When set, save requests are forwarded to the feed that owns this item instead of
		/// flagging this feed.
		/// </summary>
		private RssItem _isCommentFeedTo = null;

		/// <summary>
		/// Marks the cache file as stale; SaveContents writes only while this is set and then
		/// clears it.
		/// </summary>
		protected bool _needsContentSave = false;

		/// <summary>
		/// Static events shared by every feed instance; each handler receives the feed that raised
		/// it.
		/// </summary>
		public static event NodeRefreshCompleteDelegate NodeRefreshComplete;
		public static event NodeRefreshExceptionDelegate NodeRefreshException;
		
		public static event NodeActionDelegate NodeRefreshBegin;
		public static event NodeActionDelegate NodeRefreshQueued;

		public static event AuthenticationRequiredCallback AuthenticationRequiredCallback;

		internal static void FireNodeRefreshQueued(RssFeed feedNode) 
		{
			if (NodeRefreshQueued != null)
				NodeRefreshQueued(feedNode);
		}

		internal static void FireNodeRefreshBegin(RssFeed feedNode) 
		{
			if (NodeRefreshBegin != null)
				NodeRefreshBegin(feedNode);
		}

		/// <summary>
		/// The handler's running time is measured and logged, since handlers run on the thread that
		/// finished the refresh.
		/// </summary>
		internal static void FireNodeRefreshComplete(RssFeed feedNode, bool changes) 
		{
			if (NodeRefreshComplete != null) 
			{
				DateTime then = DateTime.Now;
				NodeRefreshComplete(feedNode, changes);
				_logger.Debug("FireNodeRefreshComplete for " + feedNode.Url + " took "
					+ DateTime.Now.Subtract(then).TotalSeconds + " seconds");
			}
		}

		/// <summary>
		/// With no subscriber both credentials come back null, and AuthenticationCallback stores
		/// those nulls.
		/// </summary>
		internal static void FireAuthenticationRequired(string url, out string username, out string password) 
		{
			if (AuthenticationRequiredCallback != null)
			{
				AuthenticationRequiredCallback(url, out username, out password);
			}
			else
			{
				username = null;
				password = null;
			}
		}

		internal static void FireNodeRefreshException(RssFeed feedNode, Exception e) 
		{
			if (NodeRefreshException != null) 
			{
				DateTime then = DateTime.Now;
				NodeRefreshException(feedNode, e);
				_logger.Debug("FireNodeRefreshException for " + feedNode.Url + " took "
					+ DateTime.Now.Subtract(then).TotalSeconds + " seconds");
			}
		}

		public RssFeed() 
		{}

		/// <summary>
		/// Goes through the Url setter, so a string without ":/" throws ArgumentException here.
		/// </summary>
		public RssFeed(string name, string url) : base(name) 
		{
			Url = url;
		}

		/// <summary>
		/// Reschedules whenever the effective refresh interval changes.
		/// </summary>
		protected override void ActualRefreshMinutesChanged()
		{
			UpdateRefreshTimer();
		}

		/// <summary>
		/// An interval of zero or less stops timed refreshes. Otherwise the period is randomised by
		/// up to 2% (at most 300 seconds) each way, and the first tick is placed relative to the
		/// last refresh.
		/// </summary>
		private void UpdateRefreshTimer()
		{
			int minutes = GetActualRefreshMinutes();

			if (minutes <= 0) 
			{
				if (_refreshTimer != null) 
				{
					_refreshTimer.Dispose();
					_refreshTimer = null;
				}
			} 
			else 
			{
				//Variate the time somewhat so that the feeds aren't always
				//refreshed in the same order
				int seconds = minutes * 60;
				// Example: 60 minutes gives 3600 seconds and a variation of min(72, 300) = 72, so
				// the period is drawn from 3528 to 3672 seconds. 300 minutes gives 18000 seconds,
				// and its 360-second variation is capped at 300.
				int variation = Math.Min(seconds / 50, 300);
				seconds = random.Next(seconds - variation, seconds + variation + 1);
				TimeSpan refreshRate = new TimeSpan(seconds * TimeSpan.TicksPerSecond);

				_logger.Debug(string.Format("Staggered refresh rate for '{0}' set to {1}", this.Name, refreshRate));
				
				// If _lastRefresh lies in the future, the remaining time would exceed a full
				// period; it is capped at one period.
				TimeSpan timeSinceLastRefresh = DateTime.Now.Subtract( _lastRefresh );
				TimeSpan timeTillNextRefresh = refreshRate.Subtract( timeSinceLastRefresh );
				if( timeTillNextRefresh > refreshRate )
					timeTillNextRefresh = refreshRate;
				// Overdue or never-refreshed feeds (such as _lastRefresh at MinValue) start 15 to
				// 19 seconds from now instead of at once, spreading startup requests.
				if( timeTillNextRefresh.Ticks < 15 * TimeSpan.TicksPerSecond )
					timeTillNextRefresh = new TimeSpan(TimeSpan.TicksPerSecond * (15 + random.Next(5)));

				// Change reuses the existing timer, so at most one timer exists per feed.
				if (_refreshTimer == null) 
					_refreshTimer = new System.Threading.Timer(new TimerCallback(TimedRefresh), null, 
						timeTillNextRefresh, refreshRate);
				else
					_refreshTimer.Change(timeTillNextRefresh, refreshRate);
			}
		}

		/// <summary>
		/// Runs on a timer thread. The schedule is redrawn only when a refresh actually started; a
		/// skipped one (busy or offline) keeps the current periodic timer.
		/// </summary>
		private void TimedRefresh(object state)
		{
			if (RefreshContents(false)) 
			{
				UpdateRefreshTimer();
			}
		}
		
		[XmlAttribute("url")]
		public string Url 
		{
			get { return _url; }
			set 
			{
				// Only checks for ":/" somewhere in the string; null is accepted and disables
				// cache file naming.
				if (value != null && value.IndexOf(":/") == -1)
					throw new ArgumentException("'" + value + "' is not a valid URL");

				string oldUrl = _url;
				try 
				{
					// The old name is read before _url changes, while _feedSaveName may still hold
					// the hashed name for the old URL.
					string oldFeedSaveFileName = _url == null ? null : GetFeedSaveFileName();
					_url = value;
                    // Cleared so GetFeedSaveFileName recomputes the hashed name for the new URL
                    // instead of returning the old one.
                    _feedSaveName = null;
					string newFeedSaveFileName = _url == null ? null : GetFeedSaveFileName();

					// The cached file is renamed only when the cache directory is known and both
					// names exist. The names must differ ignoring case and the old file must be
					// present; names differing only in case are left alone.
					if (_cacheDirectory != null
						&& oldFeedSaveFileName != null
						&& newFeedSaveFileName != null
						&& oldFeedSaveFileName.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != newFeedSaveFileName.ToUpper(System.Globalization.CultureInfo.CurrentCulture) 
						&& File.Exists(_cacheDirectory + oldFeedSaveFileName)) 
					{
						File.Move(_cacheDirectory + oldFeedSaveFileName, _cacheDirectory + newFeedSaveFileName);
					}	
					_eTag = "";
					_lastModified = "";
				} 
				catch (Exception e) 
				{
					_logger.Warn("Unable to change url to " + value, e);
					// On any failure the old URL and a cleared name cache are restored before
					// rethrowing, so the feed and its file stay consistent.
					_url = oldUrl;
					_feedSaveName = null;
					throw;
				}
			}
		}
			
		[XmlAttribute("lastRefresh")]
		public DateTime LastRefresh 
		{
			get { return _lastRefresh; }
			set
			{
				// Assigning a stored time, for example when the feed list is loaded, reschedules
				// so the next timed refresh counts from that time.
				_lastRefresh = value;
				UpdateRefreshTimer();
			}
		}

		/// <summary>
		/// DefaultValue("") lets XmlSerializer omit the attribute when the value is empty.
		/// </summary>
		[XmlAttribute("etag"), DefaultValue("")]
		public string ETag
		{
			get { return _eTag; }
			set { _eTag = value; }
		}

		[XmlAttribute("lastModified"), DefaultValue("")]
		public string LastModified
		{
			get { return _lastModified; }
			set { _lastModified = value; }
		}

		[XmlAttribute("authUserName")]
		public string AuthUserName
		{
			get { return _authUserName; }
			set { _authUserName = value; }
		}

		[XmlAttribute("authPassword")]
		public string AuthPasswordEncrypted
		{
			get { return _authPasswordEncrypted; }
			set { _authPasswordEncrypted = value; }
		}

		[XmlIgnore]
		public string AuthPassword
		{
			// Only the encrypted form is kept and serialized; this property converts on every get
			// and set.
			get { return Encryption.Decrypt(AuthPasswordEncrypted); }
			set { AuthPasswordEncrypted = Encryption.Encrypt(value); }
		}

		[XmlIgnore]
		public RssItem IsCommentFeedTo
		{
			get { return _isCommentFeedTo; }
			set { _isCommentFeedTo = value; }
		}

		[XmlIgnore]
		public RssFeedContents Contents 
		{
			get 
			{ 
				if (_contents == null) 
				{
					_contents = new RssFeedContents();
					_contents.Feed = this;
				} 
				return _contents; 
			}
			set 
			{
				// A null assignment is allowed and leaves _hasContents unchanged; the next get
				// then creates an empty contents object.
				if (value != null) 
				{
					value.Feed = this;
					_hasContents = true;
				}
				_contents = value; 
			}
		}

		public override ArrayList GetItems() 
		{
			return Contents.Items;
		}

		public override void RefreshContents() 
		{
			// Manual refreshes are skipped when the effective interval is -2, the value
			// WebRequestException sets after a 410 Gone reply.
			if (GetActualRefreshMinutes() != -2)
				RefreshContents(true);
		}

		private bool RefreshContents(bool manualRefresh) 
		{
			// Returns false when no request was sent, either because one is outstanding or because
			// Windows reports no connection; TimedRefresh uses this to decide whether to
			// reschedule.
			if (_inRefresh) return false;

			int flags;
			if (!Win32API.InternetGetConnectedState(out flags, 0)) 
			{
				_logger.Debug("No network connection found - skipping refresh of " + Url);
				return false;
			}

			_inRefresh = true;
			_logger.Debug("READING FEED FROM " + Url);
			HttpWebRequest request = AsyncWebRequest.CreateWebRequest(Url, LastModified, ETag);

			// Stored before UpdateRefreshTimer so a manual refresh pushes the next timed refresh a
			// full period away.
			_lastRefresh = DateTime.Now;
			if (manualRefresh) 
			{
				UpdateRefreshTimer();	
			}

			// Tell anyone attached to the feed that we are refreshing the contents
			FireNodeRefreshQueued(this);

			// The request runs asynchronously. StartDownload fires when data starts arriving, and
			// AuthenticationCallback asks listeners for credentials. WebRequestComplete or
			// WebRequestException finishes the refresh.
			AsyncWebRequest.Get(
				request, new RequestCompleteCallback(WebRequestComplete),
				new ExceptionCallback(WebRequestException),
				new StartDownloadCallback(StartDownload),
				new AuthenticationRequiredCallback(AuthenticationCallback), AuthUserName, AuthPassword);

			return true;
		}

		private void AuthenticationCallback(string url, out string username, out string password) 
		{
			FireAuthenticationRequired(url, out username, out password);
			// Credentials from the listener are stored, the password encrypted, and the feed is
			// flagged so they reach the saved feed data.
			AuthUserName = username;
			AuthPassword = password;
			NeedsContentSave();
		}

		public void NeedsContentSave()
		{
			// A comment feed flags its owning feed instead of itself.
			if (IsCommentFeedTo != null)
				IsCommentFeedTo.GetFeed().NeedsContentSave();
			else
				_needsContentSave = true;
		}

		/// <summary>
		/// Searches an HTML page for a usable feed address. It returns true and fills newUrl and
		/// feedContents from the first candidate that downloads and parses. The GetSync calls may
		/// also update eTag and lastModified through the refs.
		/// </summary>
		private bool FindRssFeedUrl(string html, ref string newUrl, ref RssFeedContents feedContents, ref string eTag, ref string lastModified)
		{
			_logger.Info("Trying to find rss-links from url " + Url);
			string noComments = MLHelper.StripComments(html);

			// Base for resolving relative href values found in the page.
			Uri uri = new Uri(Url);

			ArrayList potentialLinks = new ArrayList(2);
			Match linkMatch;
			for (linkMatch = HTML_LINK_TAGS_REGEX.Match(noComments);
				linkMatch.Success; linkMatch = linkMatch.NextMatch())
			{
				try 
				{
					string linkElement = linkMatch.Value;
					string relAttribute = MLHelper.GetHtmlTagAttribute(linkElement, "rel");
					if (relAttribute != null && relAttribute.ToLower() == "alternate") 
					{
						string typeAttribute = MLHelper.GetHtmlTagAttribute(linkElement, "type");
						if (typeAttribute != null) 
						{
							typeAttribute = typeAttribute.ToLower();
							if (typeAttribute ==  "application/rss+xml"
								|| typeAttribute == "text/xml" 
								|| typeAttribute == "application/atom+xml") 
							{
								string href = MLHelper.GetHtmlTagAttribute(linkElement, "href");
								if (href != null) 
								{
									_logger.Info("Found potential feed address in <link> tag: " + href);
									// Relative hrefs are resolved against the page URL; a
									// malformed one throws and is skipped by the empty catch
									// below.
									potentialLinks.Add(new Uri(uri, href));
								}
							}
						}
					}
				} 
				catch (Exception) 
				{}
			}

			// Each <link> candidate is tried in page order and validated by a synchronous download
			// and parse; any failure moves on to the next.
			foreach (Uri url in potentialLinks) 
			{
				try 
				{
					// just want to see if we get a valid stream from the URL
					HttpWebRequest request = AsyncWebRequest.CreateWebRequest(url);
					Stream stream = AsyncWebRequest.GetSync(request, ref lastModified, ref eTag);
					// The reader is built with the page URL, not the candidate, because it is only
					// used to parse the stream.
					FeedReader feedReader = new FeedReader(_url);
					feedContents = feedReader.ReadFeed(stream);
					newUrl = url.AbsoluteUri;
					return true;
				} 
				catch (Exception ex) 
				{
					_logger.Info(url + " was no rss-feed " + ex.Message);
					// ignore
				}
			}

			// nothing found from link tags, let's try <a href> tags
			ICollection aHrefs = MLHelper.FindLinks(noComments);
			// Second pass: ordinary anchors whose lower-cased href contains "rss", "rdf" or "xml".
			ArrayList uris = new ArrayList(aHrefs.Count);

			foreach (AHref link in aHrefs) 
			{
				try 
				{
					string href = link.Link.ToLower();
					if (href.IndexOf("rss") >= 0 || href.IndexOf("rdf") >= 0 || href.IndexOf("xml") >= 0) 
					{
						Uri aHrefUri = new Uri(uri, link.Link);
						// Loopback addresses are excluded since they cannot be the remote site's
						// feed.
						if (aHrefUri.Host.ToLower( System.Globalization.CultureInfo.CurrentCulture ) != "localhost" &&
							aHrefUri.Host != "127.0.0.1") 
						{
							_logger.Info("Found potential feed address in <a href> tag: " + link);
							uris.Add(aHrefUri);
						}
					}

				} 
				catch (Exception) 
				{
				}
			}			

			// prefer same host
			uris.Sort(new RssLinkComparer(uri.Host));

			// try the urls one by one and try parsing them
			foreach (Uri url in uris) 
			{
				try 
				{
					// just want to see if we get a valid stream from the URL
					HttpWebRequest request = AsyncWebRequest.CreateWebRequest(url);
					Stream stream = AsyncWebRequest.GetSync(request, ref lastModified, ref eTag);
					FeedReader feedReader = new FeedReader(_url);
					feedContents = feedReader.ReadFeed(stream);
					newUrl = url.AbsoluteUri;
					return true;
				} 
				catch (Exception ex) 
				{
					_logger.Info(url + " was no rss-feed " + ex.Message);
					// ignore
				}
			}

			// Both passes found nothing parseable; LoadFeedData then rethrows the original
			// document-type error.
			return false;
		}

		/// <summary>
		/// Runs on the request's completion thread; parsing is handed to the shared
		/// below-normal-priority worker so this thread returns at once.
		/// </summary>
		private void WebRequestComplete(byte[] dataBuffer, int dataLength, string lastModified,
			string eTag, string newUrl) 
		{
			_logger.Debug("WEB REQUEST COMPLETE: " + Url + " - took "
				+ DateTime.Now.Subtract( _lastRefresh ).TotalSeconds
				+ " seconds");
			_feedParseWorker.AddWorkerTask(new LoadFeedDataDelegate(LoadFeedData),
				new object[]{dataBuffer, dataLength, lastModified, eTag, newUrl});
		}

		public void LoadFeedData(byte[] dataBuffer, int dataLength, string lastModified, 
			string eTag, string newUrl) 
		{
			_logger.Debug("LoadFeedData(" + Url + ")");
			// A non-null newUrl means the server reported a permanent move.
			if (newUrl != null) 
			{
				_logger.Info(Url + " was moved permanently to " + newUrl);
				// The old cache file is deleted before Url changes, so the setter finds nothing to
				// rename. NeedsContentSave makes sure the merged contents are written under the
				// new name.
				RemoveCacheFile();
				Url = newUrl;
				NeedsContentSave();
			}
			// Stored after the move, since the Url setter clears them.
			ETag = eTag;
			LastModified = lastModified;

			try 
			{
				FeedReader feedReader = new FeedReader(_url);

				DateTime then = DateTime.Now;
				RssFeedContents feedContents;
				// Wraps only the first dataLength bytes of the buffer, read-only, so the encoding
				// retries below can rewind it.
				MemoryStream stream = new MemoryStream(dataBuffer, 0, 
					dataLength, false);
				try 
				{
					try 
					{
						try 
						{
							// The first attempt lets the reader detect the encoding from the raw
							// bytes. An ArgumentException triggers retries with the system default
							// encoding, then with UTF-16.
							feedContents = feedReader.ReadFeed(stream);
						} 
						catch (ArgumentException)
						{
							_logger.Warn("ArgumentException occured while trying to parse XML - try again with default character encoding");
							stream.Position = 0;
							StreamReader reader = new StreamReader(stream, Encoding.Default);
							try
							{
								feedContents = feedReader.ReadFeed(reader);
							}
							catch (ArgumentException)
							{
								_logger.Warn("ArgumentException occured while trying to parse XML - try again with unicode character encoding");
								stream.Position = 0;
								reader = new StreamReader(stream, Encoding.Unicode);
								feedContents = feedReader.ReadFeed(reader);
							}
						}
						catch (IllegalDocumentTypeException e)
						{
							// check whether this is html file - _hasContents
							if (_hasContents || (e.OuterTag != null && e.OuterTag.ToLower() != "html"))
								throw;

							// try to find rss feed from the url
							string html = Encoding.UTF8.GetString(dataBuffer, 0, dataLength);
							// Reached only while the feed has never held contents and the outer
							// tag is html or unknown. The bytes are decoded as UTF-8 and searched
							// for a feed link.
							string foundUrl = null;
							feedContents = null;
							if (FindRssFeedUrl(html, ref foundUrl, ref feedContents, 
								ref eTag, ref lastModified))
							{
								// Switching to the discovered address also renames any cache file
								// and clears the stored ETag and LastModified.
								Url = foundUrl;
							}
							else
								throw;
						}
					}
					catch (XmlException ) 
					{
						// An XmlException from any attempt above, including the encoding retries
						// and discovery, gets one more try with unescaped ampersands fixed.
						bool wasOriginalXmlParseException = false;
						try 
						{
							string feedString = Encoding.UTF8.GetString(dataBuffer, 0, dataLength);

							string fixedFeedString = MLHelper.FixUnescapeAmpersands(feedString);
							if (fixedFeedString == feedString)
								throw; // since no changes were made

							_logger.Info( "replaced '&'s with '&amp;'s in " + Url );
							feedContents = feedReader.ReadFeed(new StringReader(fixedFeedString));
						} 
						catch (Exception ex) 
						{
							_logger.Warn	(	"Tried to fix unescaped ampersands, but received " +
												"another exception after fix", ex );
							feedContents = null;
							wasOriginalXmlParseException = true;
						}
						// Rethrows the original XmlException, not the one raised while fixing, so
						// the error item shows the first parse problem.
						if (wasOriginalXmlParseException) 
							throw;
					}
				}
				catch (Exception )
				{
					// Items the reader had parsed before failing are still merged and purged, then
					// the exception continues to the outer handler, which adds the error item.
					RssFeedContents partialContents = feedReader.FeedContents;
					if (partialContents != null && partialContents.Items.Count > 0
						&& MergeContents(partialContents)) 
					{
						AutoPurge();
					}
					throw;
				}
				_logger.Debug("Parsing xml for " + Url + " took "
					+ DateTime.Now.Subtract(then).TotalSeconds + " seconds");

				then = DateTime.Now;
				// Merging returns true when any item was added, updated or an error item was
				// dropped.
				bool contentsHaveChanged = MergeContents(feedContents);
				_logger.Debug("Merging contents for " + Url + " took "
					+ DateTime.Now.Subtract(then).TotalSeconds + " seconds");

				// If item(s) were added, let observer know
				if (contentsHaveChanged) 
				{
					// Purging runs only after a change, then the cache is flagged stale before
					// listeners are told.
					AutoPurge();
					NeedsContentSave();
					FireNodeRefreshComplete(this, true);
				}
				else
					FireNodeRefreshComplete(this, false);
				_logger.Debug("PARSE & NODE REFRESH COMPLETE: " + Url);
			} 
			catch (Exception e) 
			{
				AddErrorItem("Error parsing RSS XML", e);
				_logger.Error("Error parsing RSS XML for " + Url, e);

				FireNodeRefreshException(this, e);
			}
			finally 
			{
				// Clearing here lets the next refresh start whatever the outcome of the parse.
				_inRefresh = false;
			}
		}

		private void StartDownload()
		{
			FireNodeRefreshBegin(this);
		}

		/// <summary>
		/// Turns a failed request into events: 304 and 410 replies count as completions, and
		/// everything else becomes an error item plus a NodeRefreshException.
		/// </summary>
		private void WebRequestException(Exception e) 
		{
			try 
			{
				if (e is WebException) 
				{
					WebException webEx = (WebException) e;
					if (webEx.Response is HttpWebResponse) 
					{
						HttpWebResponse response = (HttpWebResponse) webEx.Response;
						// 304 Not Modified: the server honoured the stored validators and nothing
						// is parsed.
						if (response.StatusCode == HttpStatusCode.NotModified) 
						{
							_logger.Debug("Server response: No modifications in " + Url);
							ArrayList items = _contents.Items;
							// A stale error item at index 0 is removed by building a new list from
							// index 1 onward, and the change is reported so views refresh.
							if (items.Count > 0 && ((RssItem) items[0]).IsErrorMessage) 
							{
								ArrayList newItems = new ArrayList(items.Count - 1);
								newItems.AddRange(items.GetRange(1, items.Count - 1));
								_contents.Items = newItems;
								NeedsContentSave();
								FireNodeRefreshComplete(this, true);
							}
							else
								FireNodeRefreshComplete(this, false);
							return;
						} 
						else if (response.StatusCode == HttpStatusCode.Gone /* 410 */) 
						{
							// 410 Gone sets the interval to -2, which RefreshContents() checks
							// before manual refreshes, and records the reason as an error item.
							this.RefreshMinutes = -2;
							AddErrorItem("This feed no longer exists", e);
							FireNodeRefreshComplete(this, true);
							return;
						}
					}
				}
				AddErrorItem("Error reading URL", e);
				_logger.Error("Error reading " + Url, e);
				FireNodeRefreshException(this, e);
			} 
			finally 
			{
				_inRefresh = false;
			}
		}

		/// <summary>
		/// Keeps at most one error item, at index 0: an existing one is reused and undeleted,
		/// otherwise a new read item is inserted at the front.
		/// </summary>
		private void AddErrorItem(string messagePrefix, Exception e) 
		{
			NeedsContentSave();

			RssItem errorItem;
			// HasError reads Contents, which creates _contents if needed, so _contents is non-null
			// in both branches below.
			if (HasError()) 
			{
				errorItem = (RssItem) _contents.Items[0];
				errorItem.IsDeleted = false;
			}
			else 
			{
				errorItem = new RssItem();
				errorItem.IsErrorMessage = true;
				errorItem.IsRead = true;
				errorItem.SetFeedContents(_contents);
				_contents.Items = ListHelper.CopyAndInsert(_contents.Items, 0, errorItem);
			}

			string errorString = messagePrefix + ": " + e.Message;
			// Example: prefix "Error reading URL", message "timeout" and inner message "refused"
			// give "Error reading URL: timeout: refused".
			if (e.InnerException != null)
				errorString = errorString + ": " + e.InnerException.Message;

			errorItem.PubDate = DateTime.Now;
			errorItem.ParseDate = errorItem.PubDate;
			errorItem.Title = errorString;

			string validatorLink = "<a href=\"http://feedvalidator.org/check?url=" + HttpUtility.UrlEncode(Url) + "\" target=\"_blank\">validate this feed</a>";

			string emailSubject = "SharpReader Bug: " + errorString;
			string emailBody = 	"An Exception was thrown while attempting to read " + Url + "\n\n"
				+ errorString + "\n\n"
				+ Application.ProductName + " v" + Application.ProductVersion + "\n\n"
				+ e.ToString();
			// UrlEncode writes spaces as '+', which a mailto body would show literally, so they
			// are replaced with %20.
			string emailLink = "<a href=\"mailto:bugs@newsapp.example?subject=" 
				+ HttpUtility.UrlEncode(emailSubject).Replace("+", "%20") 
				+ "&body=" + HttpUtility.UrlEncode(emailBody).Replace("+", "%20") 
				+ "\">send an error report</a>";

			errorItem.Description = errorString
				+ "\n<p>\nPlease try to " + validatorLink + ". If this feed validates as correct RSS, you can "
				+ emailLink + ".";
		}

		/// <summary>
		/// Unlike AddErrorItem, this item is left unread and is not inserted anywhere; LoadContents
		/// adds it to the fresh contents.
		/// </summary>
		private RssItem CreateCacheErrorItem(Exception e, string savedFileName) 
		{
			RssItem errorItem = new RssItem();
			errorItem.IsErrorMessage = true;
			errorItem.SetFeedContents(_contents);

			errorItem.PubDate = DateTime.Now;
			errorItem.ParseDate = errorItem.PubDate;
			errorItem.Title = "Unable to read cache-file for this feed";
			errorItem.IsRead = false;

			string description = "An Exception was thrown while attempting to read the cache-file for " + Url + "\n\n";

			string emailSubject = "SharpReader Bug: Unable to read cache-file";
			string emailBody = 	description
				+ "<<PLEASE ATTACH " + savedFileName + " TO THIS EMAIL>>\n\n" 
				+ Application.ProductName + " v" + Application.ProductVersion + "\n\n"
				+ e.ToString();
			string emailLink = "<a href=\"mailto:bugs@newsapp.example?subject=" 
				+ HttpUtility.UrlEncode(emailSubject).Replace("+", "%20") 
				+ "&body=" + HttpUtility.UrlEncode(emailBody).Replace("+", "%20") 
				+ "\">sending an error report</a>";

			errorItem.Description = description
				+ "<p>The unreadable cache-file has been saved as " + savedFileName
				+ "\n\n<p>You can report this bug by " + emailLink
				+ " and attaching the saved cache-file mentioned above.";

			return errorItem;
		}

		/// <summary>
		/// Relies on the rule that an error item, if any, sits at index 0.
		/// </summary>
		public bool HasError() 
		{
			return Contents.Items.Count > 0 && ((RssItem) Contents.Items[0]).IsErrorMessage;
		}

		/// <summary>
		/// Marks items as deleted, never removes them. Only items that are not deleted, not errors
		/// and not locked are counted, and unread or updated ones only when the user allows purging
		/// them.
		/// </summary>
		private void AutoPurge() 
		{
			int maxDays = GetActualPurgeMaxDays();
			int maxItems = GetActualPurgeMaxItems();

			// don't erase items
			if (maxDays <= 0 && maxItems <= 0)
				return;

			bool purgeUnreadItems = GetActualPurgeUnreadItems();
			// A non-positive limit disables that limit: the date becomes MinValue or the count
			// becomes Int32.MaxValue.
			DateTime earliestDate = maxDays <= 0 ? DateTime.MinValue 
				: DateTime.Now.AddDays(-maxDays);
			if (maxItems <= 0) 
				maxItems = Int32.MaxValue;

			int count = 0;
			// Items are counted in list order, so the earliest eligible items are kept.
			foreach (RssItem item in Contents.Items) 
			{
				if (!item.IsDeleted && !item.IsErrorMessage && !item.IsLocked)
					// Skip unread items if the user has asked that we not delete them
					if (purgeUnreadItems || !item.IsUnreadOrUpdated) 
				{
					count++;
					// Example: with maxItems 2 and three eligible items, the third is deleted even
					// if recent; with maxDays 7, any item parsed over seven days ago goes
					// regardless of count.
					if (item.ParseDate < earliestDate || count > maxItems)
						item.IsDeleted = true;
				}
			}
		}

		/// <summary>
		/// Builds the new item list from the fetched items, substituting the existing object for
		/// each matched item so its state is kept. It then appends old undeleted items no longer in
		/// the feed and installs the result as Contents.
		/// </summary>
		private bool MergeContents(RssFeedContents newContents) 
		{
			// Set up backlink
			newContents.Feed = this;

			bool changed = false;
			
			// create copies of collections to use as we loop through comparisons
			ArrayList myNewContentsList = new ArrayList(newContents.Items);
			// One copy becomes the result list; the other shrinks as items match, so each fetched
			// item matches at most one old item.
			ArrayList unmatchedNewItems = new ArrayList(newContents.Items);

			int matchedCount = 0;
			foreach (RssItem item in Contents.Items)
			{
				item.IsNew = false;
				// Error items are not carried into the new list, so a successful merge drops any
				// previous error and counts as a change.
				if (item.IsErrorMessage)
				{
					changed = true;
				}
				else
				{
					// find match from new content
					RssItem matchingItem = FindMatchingItem(item, unmatchedNewItems);
					if (matchingItem != null) 
					{
						matchedCount++;
						
						// remove this item from the comparison list
						unmatchedNewItems.Remove(matchingItem);

						// If the contents have been updated, set the refreshed time
						if (item.UpdateContents(matchingItem)) 
						{
							changed = true;
						}

						// The old object replaces the fetched one in the same position, keeping
						// feed order while preserving its state.
						int i = myNewContentsList.IndexOf(matchingItem);
						myNewContentsList[i] = item;
					} 
					else if (!item.IsDeleted) 
					{
						// old item not in the feed - maintain the item in the feed
						// so that user can find it, but it doesn't exist in feed without this
						myNewContentsList.Add(item);
						// Kept so the user can still find it; StillInFeed false marks it as gone
						// from the server's feed.
						item.SetFeedContents(newContents);
						item.StillInFeed = false;
					}
				}
			}

			// Any fetched item without a match is new, so the merge counts as changed.
			if (matchedCount != newContents.Items.Count)
				changed = true;

			newContents.Items = myNewContentsList;
			// The swap happens under a lock on the BlogSphere type so the feed is removed and
			// re-added with its new contents as one step.
			lock (typeof(BlogSphere)) 
			{
				BlogSphere.RemoveFeed(this);
				Contents = newContents;
				BlogSphere.AddFeed(this);
			}
			return changed;
		}

		/// <summary>
		/// A non-empty Guid is tried first against every candidate; only then does the field
		/// comparison in SameItem run.
		/// </summary>
		private RssItem FindMatchingItem(RssItem anItem, IList aContents) 
		{
			if (anItem.Guid != null && anItem.Guid.Value.Length > 0) 
			{
				foreach (RssItem newItem in aContents) 
				{
					if (newItem.Guid == anItem.Guid)
						return newItem;
				}
			}

			foreach (RssItem newItem in aContents) 
			{
				if (SameItem(anItem, newItem))
					return newItem;
			}
			return null;
		}

		/// <summary>
		/// Counts which of the old item's non-empty title, link and description equal the new
		/// item's. An old item with all three empty never matches.
		/// </summary>
		private bool SameItem(RssItem oldItem, RssItem newItem) 
		{
			int matchCount = 0;
			int itemCountUsed = 0;

			if (oldItem.Title.Length > 0) 
			{
				itemCountUsed++;
				if (newItem.Title == oldItem.Title)
					matchCount ++;
			}

			if (oldItem.Link.Length > 0) 
			{
				itemCountUsed++;
				if (newItem.Link == oldItem.Link)
					matchCount ++;
			}
				
			if (oldItem.Description.Length > 0) 
			{
				itemCountUsed++;
				if (newItem.Description == oldItem.Description)
					matchCount ++;
			}

			// check to see if Guids are equal too
			// only works if one is not null so we check if not null on both
			if (oldItem.Guid != null && newItem.Guid != null
				&& oldItem.Guid.Value.Length > 0 && newItem.Guid.Value.Length > 0 
				// don't count this one if Item.Link specified separately in RSS; we infer the link from the GUID, in the FeedReader
				&& newItem.Guid.Value != newItem.Link) 
			{
				// With usable GUIDs on both sides, every used field must match. Example: title and
				// link equal but description changed gives 2 of 3, so no match.
				return itemCountUsed > 0 && matchCount == itemCountUsed;
			}
			else 
			{
				// Without such GUIDs, all used fields matching or any two matching is enough, so
				// the 2-of-3 example above does match.
				return (itemCountUsed > 0 && matchCount == itemCountUsed) || matchCount >= 2;
			}
		}

		private string GetLongFeedSaveFileName() 
		{
			string fileName = Url;
			// remove protocol
			int protocolIndex = fileName.IndexOf("://");
			if (protocolIndex >= 0)
				fileName = fileName.Substring(protocolIndex + "://".Length);
			fileName = fileName.Replace('/', '-');
			fileName = fileName.Replace('\\', '-');
			fileName = fileName.Replace(':', '-');
			fileName = fileName.Replace('?', '-');
			fileName = fileName.Replace('*', '-');
			fileName = fileName.Replace('"', '-');
			fileName = fileName.Replace('<', '-');
			fileName = fileName.Replace('>', '-');
			fileName = fileName.Replace('|', '-');

			if (!fileName.EndsWith(".xml") && !fileName.EndsWith(".XML"))
				fileName = fileName + ".xml";

			return fileName;

		}

		private string _feedSaveName = null;

		/// <summary>
		/// Only the shortened name is cached in _feedSaveName; names within the limit are
		/// recomputed on each call.
		/// </summary>
		private string GetFeedSaveFileName() 
		{
			if( _feedSaveName != null ) return _feedSaveName;
			string fileName = GetLongFeedSaveFileName();
			if (fileName.Length <= MAX_FILE_LENGTH)
				return fileName;

			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			// Lower-casing makes URLs that differ only in case hash to the same name.
			byte[] bytes = Encoding.ASCII.GetBytes(Url.ToLower(System.Globalization.CultureInfo.CurrentCulture));
			byte[] hash = md5.ComputeHash(bytes);
			string hashHex = ToHexString(hash);

			// MD5 yields 16 bytes or 32 hex characters, so 91 prefix characters plus "#", 32 hex
			// and ".xml" give exactly 128.
			_feedSaveName = fileName.Substring(0, (MAX_FILE_LENGTH - 5) - hashHex.Length) + "#" + hashHex + ".xml";
			return _feedSaveName;
		}
		
		static readonly private char[] HEX_DIGITS = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
				'a', 'b', 'c', 'd', 'e', 'f' };
			
		/// <summary>
		/// Two lowercase hex digits per byte, high nibble first; for example byte 171 gives "ab".
		/// </summary>
		public static string ToHexString(byte[] bytes) 
		{
			char[] buf = new char[bytes.Length * 2];

			for (int i = 0; i < bytes.Length; ++i) 
			{
				int b = bytes[i];
				buf[i * 2 + 0] = HEX_DIGITS[b >> 4];
				buf[i * 2 + 1] = HEX_DIGITS[b & 0x0f];
			}
			return new String(buf);
		}

		/// <summary>
		/// Saves the contents of the feed to the <tt>cacheDirectory</tt>
		/// if there have been any changes. If the destination directory
		/// doesn't exist, it is created.
		/// </summary>
		/// <param name="cacheDirectory"></param>
		public override void SaveContents(string cacheDirectory) 
		{
			// Remembered so later URL changes and removals can find the file.
			_cacheDirectory = cacheDirectory;

			if (Url != null /* for testcases */ && _needsContentSave) 
			{
				Directory.CreateDirectory(cacheDirectory);
				string fileName = GetFeedSaveFileName();
				string filePath = cacheDirectory + fileName;
				_logger.Debug("Saving feed to " + fileName);
				// The file is written under a ".new" name first, so a serialization failure leaves
				// the previous cache file untouched. Only then is the old file replaced.
				using (StreamWriter sw = File.CreateText(filePath + ".new"))
				{
					_xmlSerializer.Serialize(sw, Contents);
				}
				File.Delete(filePath);
				File.Move(filePath + ".new", filePath);
				_needsContentSave = false;
			}
		}

		/// <summary>
		/// Unregisters the feed, deletes its cache file and stops its timer, in that order.
		/// </summary>
		protected internal override void CleanupAfterRemove()
		{
			BlogSphere.RemoveFeed(this);
			RemoveCacheFile();
			Dispose();
		}

		/// <summary>
		/// Deletion failures are logged and not rethrown, so removing a feed never fails on a
		/// locked file.
		/// </summary>
		internal void RemoveCacheFile()
		{
			if (Url != null && Url.Length > 0 && _cacheDirectory != null)
			{
				string fileName = GetFeedSaveFileName();
				string filePath = _cacheDirectory + fileName;
				try 
				{
					File.Delete(filePath);
				} 
				catch (Exception ex) 
				{
					_logger.Error("Unable to remove " + filePath, ex);
				}
			}
		}

		private RssFeedContents LoadContentsFromFile(string fileName)
		{
			using (StreamReader sr = File.OpenText(fileName))
			{
				RssFeedContents output = 
					(RssFeedContents) _xmlSerializer.Deserialize(
					new XmlTextReader(sr));
				// Deserialized items need their links back to the contents restored before use.
				output.RefreshBackLinks();
				return output;
			}
		}

		/// <summary>
		/// Loads the contents of the feed from the file in the
		/// <tt>cacheDirectory</tt> specified. If the file doesn't
		/// exist, returns an empty RssFeedContents.
		/// </summary>
		/// <param name="cacheDirectory"></param>
		/// <returns></returns>
		public override void LoadContents(string cacheDirectory)
		{
			_cacheDirectory = cacheDirectory;

			string fileName = GetFeedSaveFileName();
			string filePath = cacheDirectory + fileName;
			RssFeedContents contents = null;
			// A missing short name may mean the file still has the long, unhashed name. It is
			// renamed so later saves and loads use the new name.
			if (!File.Exists(filePath))
			{
				// try to find the file with .xml ending
				string longFileName = GetLongFeedSaveFileName();
				string longFilePath = cacheDirectory + longFileName;
				if (File.Exists(longFilePath)) 
				{
					// file found with filename length <= MAX_FILE_LENGTH - move file
					_logger.Info("Renaming file '" + longFileName + "' to '" + fileName + "'.");
					File.Move(longFilePath, filePath);
				}
				else 
				{
					_logger.Error("Neither '" + fileName + "' nor '" + longFileName + "' exists.");
					contents = new RssFeedContents();
				}
			}

			if (contents == null) 
			{
				_logger.Debug("Loading feed from " + fileName);
				try 
				{
					contents = LoadContentsFromFile(filePath);
				}
				catch (FileNotFoundException fnfe)
				{
					_logger.Error("Cache file not found", fnfe);
					contents = new RssFeedContents();					
				}
				catch (DirectoryNotFoundException) 
				{
					_logger.Error("Cache directory not found");
					contents = new RssFeedContents();
				}
				catch (Exception e) 
				{
					_logger.Error("Unable to load cache-file " + filePath, e);
					// An unreadable file is moved aside with a timestamp and ".error2" suffix so
					// the next save does not overwrite it, and an unread error item points the
					// user to it.
					string savedFileName = filePath + "." + DateTime.Now.ToString("MMdd-HHmmss") + ".error2";
					File.Move(filePath, savedFileName);
					contents = new RssFeedContents();
					contents.Items.Add(CreateCacheErrorItem(e, savedFileName));
				}
			}

			// A freshly loaded cache matches disk; only merged error files below set this again.
			_needsContentSave = false;


			try 
			{
				// Leftover ".error" files carry a timestamp of four digits, a dash and six digits.
				// Their non-error items missing from the loaded contents are appended, and each
				// merged file is deleted.
				string[] errorFiles = 
					Directory.GetFiles(cacheDirectory, fileName + ".????-??????.error");
				foreach (string errorFile in errorFiles)
				{
					try 
					{
						RssFeedContents errorContents = 
							LoadContentsFromFile(errorFile);
						foreach (RssItem item in errorContents.Items) 
						{
							if (!(item.IsErrorMessage) 
								&& FindMatchingItem(item, contents.Items) == null) 
							{
								contents.Items.Add(item);
								item.SetFeedContents(contents);
								_needsContentSave = true;
							}
						}
						File.Delete(errorFile);
						_logger.Debug("Succesfully merged error-file " + errorFile);
					} 
					catch (Exception e) 
					{
						// Appending "2" turns ".error" into ".error2", which the search pattern no
						// longer matches, so a file that fails twice is not retried.
						_logger.Error("Still Unable to load error-cache-file " 
							+ errorFile, e);
						// since we still couldn't load it
						File.Move(errorFile, errorFile + "2");
					}					
				}
			} 
			catch (DirectoryNotFoundException dnfe)
			{
				_logger.Error("Caught DirectoryNotFoundException while trying to read .error files", dnfe);
			}

			// Goes through the Contents setter so the back link is set and _hasContents becomes
			// true before the feed is registered.
			Contents = contents;
			BlogSphere.AddFeed(this);
		}

		public override RssFeed FindFeedByUrl(string url)
		{
			// Case-insensitive match; the length check first skips lower-casing for most
			// non-matching URLs.
			if (url.Length == Url.Length && url.ToLower(System.Globalization.CultureInfo.CurrentCulture ) == Url.ToLower(System.Globalization.CultureInfo.CurrentCulture ))
				return this;

			return null;
		}

		public override void RefreshBackLinks()
		{
		}

		/// <summary>
		/// Orders candidate feed URLs so ones on the page's own host come first, then by ascending
		/// UrlScore.
		/// </summary>
		class RssLinkComparer : IComparer
		{
			private string _hostName;

			public RssLinkComparer(string hostName)
			{
				_hostName = hostName;
			}

			public int Compare(object o1, object o2)
			{
				Uri uri1 = (Uri) o1;
				Uri uri2 = (Uri) o2;

				if (uri1.Host == _hostName) 
				{
					if (uri2.Host != _hostName)
						return -1; // uri1 smaller since it's the same host
				}
				else if (uri2.Host == _hostName) 
				{
					return 1; // uri2 smaller since it's the same host
				}
				 
				return UrlScore(uri1) - UrlScore(uri2);
			}
			
			/// <summary>
			/// Lower scores mean more feed-like paths; checks run in order, so "/index.rdf" scores
			/// 4 rather than the 6 of any ".rdf", and "/feed.rss" scores 3.
			/// </summary>
			private static int UrlScore(Uri uri) 
			{
				string url = uri.PathAndQuery.ToLower();

				if (url.EndsWith("rss.xml")) 
					return 1;
				else if (url.EndsWith("?flav=rss")) 
					return 2;
				else if (url.EndsWith(".rss")) 
					return 3;
				else if (url.EndsWith("index.rdf")) 
					return 4;
				else if (url.EndsWith("index.xml")) 
					return 5;
				else if (url.EndsWith(".rdf")) 
					return 6;
				else if (url.EndsWith(".xml")) 
					return 7;
				else if (url.IndexOf("rss") >= 0) 
					return 8;
				else if (url.IndexOf("rdf") >= 0)
					return 9;
				else if (url.IndexOf("xml") >= 0)
					return 10;
				else 
					return 11;
			}
		}

		/// <summary>
		/// Stops timed refreshes; the timer reference is kept but no longer fires.
		/// </summary>
		public override void Dispose()
		{
			if (_refreshTimer != null) 
			{
				_refreshTimer.Dispose();
			}
		}

	}
}
