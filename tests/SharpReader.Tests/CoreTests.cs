/*
 * Exercises the program's core without its main window: feed refresh over HTTP against
 * CoreTestServer, parsing, merging and purging items, the cache, settings, OPML, the loopback
 * servers, plugins, the worker thread, markup helpers, encryption and logging. CoreTestSetup runs
 * once before the fixtures in this namespace. Through environment variables it redirects the
 * application-data folder to a new temporary one, and it deletes that folder at the end. Refresh
 * works through RssFeed's static events, which every feed shares, so each test subscribes with
 * filters for its own feed and unsubscribes when done.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net.Config;
using Microsoft.CSharp;
using NUnit.Framework;
using SharpReader.Blogsphere;
using SharpReader.IO;
using SharpReader.Log;
using SharpReader.Model;
using SharpReader.OPML;
using SharpReader.Plugin;
using SharpReader.Rssreader;
using SharpReader.Settings;
using SharpReader.Subscriptionserver;
using SharpReader.Util;

namespace SharpReader.Tests {
	/// <summary>
	/// Points the application data folder (Mono: $XDG_CONFIG_HOME) at a temporary folder before
	/// AppSettings is first used, so no test touches the user's own settings.
	/// </summary>
	[SetUpFixture]
	public class CoreTestSetup {
		[OneTimeSetUp]
		public void RedirectAppData() {
			// A runner may preset the folder; then nothing is created here, _createdDir stays null
			// and nothing is deleted at the end.
			if (Environment.GetEnvironmentVariable("SHARPREADER_TEST_APPDATA") == null) {
				string dir = Path.Combine(Path.GetTempPath(), "sharpreader-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
				Environment.SetEnvironmentVariable("SHARPREADER_TEST_APPDATA", dir);
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
				_createdDir = dir;
			}
		}

		private string _createdDir;

		[OneTimeTearDown]
		public void RemoveAppData() {
			// log4net is shut down first so its appenders close the log file before the folder is
			// deleted; an IOException from a file still in use is ignored.
			log4net.LogManager.Shutdown();
			if (_createdDir != null)
				try { Directory.Delete(_createdDir, true); } catch (IOException) {}
		}
	}

	[TestFixture]
	public class CoreTests {
		private static string Rss(params string[] items) {
			// Builds a minimal RSS 2.0 document titled "Loopback" around the given items.
			return "<rss version=\"2.0\"><channel><title>Loopback</title><link>http://feed.example/</link>" + string.Concat(items) + "</channel></rss>";
		}

		private static string Item(string id, string description) {
			return "<item><title>T" + id + "</title><link>http://feed.example/" + id + "</link><description>" + description + "</description></item>";
		}

		/// <summary>
		/// RefreshContents as the timer and the menus call it; waits (bounded) for the feed's refresh events.
		/// </summary>
		private static Exception Refresh(RssFeed feed) {
			// Returns the exception from NodeRefreshException, or null when the refresh completed;
			// every handler checks node == feed because the events fire for all feeds.
			Exception failure = null;
			ManualResetEvent done = new ManualResetEvent(false);
			NodeRefreshCompleteDelegate complete = (node, changed) => { if (node == feed) done.Set(); };
			NodeRefreshExceptionDelegate failed = (node, e) => { if (node == feed) { failure = e; done.Set(); } };
			ManualResetEvent queued = new ManualResetEvent(false);
			NodeActionDelegate started = node => { if (node == feed) queued.Set(); };
			RssFeed.NodeRefreshComplete += complete;
			RssFeed.NodeRefreshException += failed;
			RssFeed.NodeRefreshQueued += started;
			try {
				// The feed ignores a refresh until its previous one has wholly ended, a moment after
				// that one's events; ask again until it is queued.
				for (int i = 0; i < 100 && !queued.WaitOne(0); i++) {
					feed.RefreshContents();
					// Each try waits up to 50 ms for the queued event, so the loop gives up after
					// about 5 seconds and the outcome wait below then fails.
					queued.WaitOne(50);
				}
				// Up to 15 seconds for either the complete or the exception event.
				Assert.IsTrue(done.WaitOne(15000), "refresh of " + feed.Url + " ended");
			} finally {
				RssFeed.NodeRefreshComplete -= complete;
				RssFeed.NodeRefreshException -= failed;
				RssFeed.NodeRefreshQueued -= started;
			}
			return failure;
		}

		private static RssItem Find(RssFeed feed, string title) {
			// Compares titles exactly and returns null when no item matches.
			foreach (RssItem item in feed.Contents.Items)
				if (item.Title == title) return item;
			return null;
		}

		[Test]
		public void CoreRefreshReadsGzipAndKeepsItemsOn304() {
			int requests = 0;
			using (CoreTestServer server = new CoreTestServer(c => {
				requests++;
				// The second refresh is expected to send the ETag from the first response; the 304
				// then has no body.
				if (c.Request.Headers["If-None-Match"] == "\"v1\"") {
					c.Response.StatusCode = 304;
					return;
				}
				// The client must advertise gzip, and the reply really is gzip-encoded, so the two
				// items prove it was inflated.
				Assert.That(c.Request.Headers["Accept-Encoding"], Does.Contain("gzip"));
				c.Response.AddHeader("ETag", "\"v1\"");
				CoreTestServer.Send(c, Rss(Item("1", "one"), Item("2", "two")), true);
			})) {
				RssFeed feed = new RssFeed("loopback", server.BaseUrl + "feed.xml");
				Assert.IsNull(Refresh(feed));
				Assert.AreEqual(2, feed.Contents.Items.Count);
				Assert.AreEqual("\"v1\"", feed.ETag);

				// Two requests in all, items kept and no error: a 304 leaves the existing contents
				// alone.
				Assert.IsNull(Refresh(feed));
				Assert.AreEqual(2, requests);
				Assert.AreEqual(2, feed.Contents.Items.Count);
				Assert.IsFalse(feed.HasError());
			}
		}

		[Test]
		public void CoreRefreshFollows301AndMovesTheFeed() {
			using (CoreTestServer server = new CoreTestServer(c => {
				if (c.Request.Url.AbsolutePath == "/old.xml") {
					c.Response.StatusCode = 301;
					// The Location is relative; the feed is expected to resolve it against the old
					// URL and take the result as its new Url.
					c.Response.AddHeader("Location", "/new.xml");
				} else
					CoreTestServer.Send(c, Rss(Item("1", "one")));
			})) {
				RssFeed feed = new RssFeed("moved", server.BaseUrl + "old.xml");
				Assert.IsNull(Refresh(feed));
				Assert.AreEqual(server.BaseUrl + "new.xml", feed.Url);
				Assert.AreEqual(1, feed.Contents.Items.Count);
			}
		}

		[Test]
		public void CoreRefreshAsksForCredentialsOn401() {
			// Only this exact Basic header, built from the user name and password the callback
			// returns, gets the feed; anything else gets 401.
			string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("alice:secret"));
			using (CoreTestServer server = new CoreTestServer(c => {
				if (c.Request.Headers["Authorization"] != expected) {
					c.Response.StatusCode = 401;
					c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"feeds\"");
				} else
					CoreTestServer.Send(c, Rss(Item("1", "private")));
			})) {
				string askedFor = null;
				AuthenticationRequiredCallback ask = (string url, out string user, out string password) => {
					askedFor = url; user = "alice"; password = "secret";
				};
				// The callback is static, so it is removed in finally to keep it away from other
				// tests.
				RssFeed.AuthenticationRequiredCallback += ask;
				try {
					RssFeed feed = new RssFeed("private", server.BaseUrl + "private.xml");
					Assert.IsNull(Refresh(feed));
					Assert.AreEqual(server.BaseUrl + "private.xml", askedFor);
					Assert.AreEqual("private", ((RssItem)feed.Contents.Items[0]).Description);
					// The password given through the callback is expected to be kept on the feed.
					Assert.AreEqual("secret", feed.AuthPassword);
				} finally {
					RssFeed.AuthenticationRequiredCallback -= ask;
				}
			}
		}

		[Test]
		public void CoreHeaderlessDeflateIsInflatedOnRetry() {
			MemoryStream raw = new MemoryStream();
			// DeflateStream writes raw deflate data with no zlib header; 6 is the UTF-8 length of
			// "<rss/>".
			using (DeflateStream deflate = new DeflateStream(raw, CompressionMode.Compress))
				deflate.Write(Encoding.UTF8.GetBytes("<rss/>"), 0, 6);
			// DecodeIfNeeded is expected to return the plain bytes even for this headerless
			// stream.
			MemoryStream decoded = AsyncWebRequest.DecodeIfNeeded("deflate", new MemoryStream(raw.ToArray()));
			Assert.AreEqual("<rss/>", Encoding.UTF8.GetString(decoded.ToArray()));
		}

		private static RssFeedContents Parse(string xml) {
			return new FeedReader("http://feed.example/feed").ReadFeed(new StringReader(xml));
		}

		[Test]
		public void CoreFeedReaderParsesRss20RdfAndAtom() {
			// Escaped markup and a CDATA section in one description are expected to come out
			// unescaped once and joined: "<b>bold</b> & <i>x</i>".
			RssFeedContents rss = Parse(Rss(Item("1", "&lt;b&gt;bold&lt;/b&gt;<![CDATA[ & <i>x</i>]]>")));
			Assert.AreEqual("Loopback", rss.Title);
			Assert.AreEqual("<b>bold</b> & <i>x</i>", ((RssItem)rss.Items[0]).Description);

			// RSS 1.0: items sit beside the channel, not inside it.
			RssFeedContents rdf = Parse("<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\">" +
				"<channel><title>RDF</title></channel><item><title>R1</title><link>http://feed.example/r1</link></item></rdf:RDF>");
			Assert.AreEqual("RDF", rdf.Title);
			Assert.AreEqual("http://feed.example/r1", ((RssItem)rdf.Items[0]).Link);

			RssFeedContents atom = Parse("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Atom</title>" +
				"<entry><title>A1</title><link href=\"a1\"/><id>urn:a1</id><author><name>Alice</name></author><content type=\"html\">&lt;p&gt;hi&lt;/p&gt;</content></entry></feed>");
			RssItem entry = (RssItem)atom.Items[0];
			Assert.AreEqual("Atom", atom.Title);
			Assert.AreEqual("http://feed.example/a1", entry.Link);
			Assert.AreEqual("Alice", entry.Author);
			Assert.AreEqual("<p>hi</p>", entry.Description);
		}

		[Test]
		public void CoreFeedReaderReadsRssUnderAnUnknownDefaultNamespace() {
			// An unexpected default namespace on the rss root is still read as plain RSS 2.0.
			RssFeedContents rss = Parse("<rss xmlns=\"http://unknown.example/ns\"><channel><title>T</title>" + Item("1", "d") + "</channel></rss>");
			Assert.AreEqual("T", rss.Title);
			Assert.AreEqual(1, rss.Items.Count);
		}

		private static void Load(RssFeed feed, string xml) {
			byte[] data = Encoding.UTF8.GetBytes(xml);
			// Hands the bytes to the feed as if they had been downloaded, with the remaining
			// arguments left empty.
			feed.LoadFeedData(data, data.Length, "", "", null);
		}

		[Test]
		public void CoreMergeMarksNewUpdatedVanishedAndPurges() {
			RssFeed feed = new RssFeed("merge", "http://feed.example/merge");
			Load(feed, Rss(Item("A", "a"), Item("B", "b")));
			// Both first items are marked read, so later purging has to decide about read and
			// unread items alike.
			Find(feed, "TA").IsRead = true;
			Find(feed, "TB").IsRead = true;

			feed.PurgeMaxItems = 3;
			// A comes back with a new description (updated), C is new and B is missing; with room
			// for 3 items, B stays but is marked no longer in the feed.
			Load(feed, Rss(Item("A", "a2"), Item("C", "c")));
			Assert.IsTrue(Find(feed, "TA").IsUpdated);
			Assert.IsTrue(Find(feed, "TC").IsNew);
			Assert.IsFalse(Find(feed, "TB").StillInFeed);
			Assert.IsFalse(Find(feed, "TB").IsDeleted);

			feed.PurgeMaxItems = 1;
			// With room for 1 item and unread purging on, the expectations are: TA (still in the
			// feed) kept, TC (unread) and TB (already gone) deleted.
			feed.PurgeUnreadItems = DefaultableBoolean.Yes;
			Load(feed, Rss(Item("A", "a3"), Item("C", "c"), Item("D", "d")));
			Assert.IsFalse(Find(feed, "TA").IsDeleted);
			Assert.IsTrue(Find(feed, "TC").IsDeleted);
			Assert.IsTrue(Find(feed, "TB").IsDeleted);
		}

		[Test]
		public void CoreBlogSphereListsALinkRepeatedInADescriptionOnceAndNothingForARemovedFeed() {
			RssFeed feed = new RssFeed("links", "http://feed.example/links");
			// A's description holds the same link twice and B's once more; the links are escaped
			// markup inside the description.
			Load(feed, Rss(Item("A", "&lt;a href=\"http://x.example/\"&gt;x&lt;/a&gt; &lt;a href=\"http://x.example/\"&gt;again&lt;/a&gt;"),
				Item("B", "&lt;a href=\"http://x.example/\"&gt;x&lt;/a&gt;")));
			// The repeated link is expected once in A's list.
			IList links = BlogSphere.GetNonItemLinks(Find(feed, "TA"), new ArrayList());
			Assert.AreEqual(1, links.Count);
			Assert.AreEqual("http://x.example/", ((AHref)links[0]).Link);

			// After removal, B must find no identical items and no links or responses; the feed's
			// items are no longer counted.
			BlogSphere.RemoveFeed(feed);
			Assert.AreEqual(0, BlogSphere.GetIndenticalItems(Find(feed, "TB"), new ArrayList()).Count);
			Assert.IsFalse(BlogSphere.HasLinksOrResponses(Find(feed, "TB"), new ArrayList()));
		}

		[Test]
		public void CoreFeedCacheIsSavedAndLoaded() {
			string dir = Path.Combine(Path.GetTempPath(), "sharpreader-cache-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			try {
				RssFeed feed = new RssFeed("cached", "http://feed.example/cached.xml");
				Load(feed, Rss(Item("1", "one"), Item("2", "two")));
				Find(feed, "T2").IsLocked = true;
				// The locked flag is set before saving, so the reload must carry item flags, not
				// just the text.
				feed.SaveContents(dir);

				RssFeed again = new RssFeed("cached", "http://feed.example/cached.xml");
				again.LoadContents(dir);
				Assert.AreEqual(2, again.Contents.Items.Count);
				Assert.IsTrue(Find(again, "T2").IsLocked);
				// Items read back must point to the feed that loaded them.
				Assert.AreSame(again, Find(again, "T1").GetFeed());
			} finally {
				Directory.Delete(dir, true);
			}
		}

		[Test]
		public void CoreAppSettingsStartWithDefaultsThenKeepWhatIsSaved() {
			string appData = AppSettings.APP_DATA_PATH;
			// If the setup redirect did not apply, the test stops as inconclusive instead of
			// deleting the real settings below.
			if (!appData.StartsWith(Path.GetTempPath()))
				Assert.Inconclusive("application data folder is not a test folder: " + appData);
			// With these files gone, Load must start from defaults: IsNew and 5 default feeds.
			foreach (string name in new string[] { "settings.xml", "subscriptions.xml", "subscriptions.xml.old" })
				File.Delete(Path.Combine(appData, name));

			AppSettings settings = AppSettings.Load();
			// The default feeds name outside hosts: their timed refreshes are switched off.
			settings.SubscribedFeeds.RefreshMinutes = 0;
			Assert.IsTrue(settings.IsNew);
			Assert.AreEqual(5, settings.SubscribedFeeds.Feeds.Count);

			// 7 is just a value to check the round trip.
			settings.AlertPopupTime = 7;
			settings.SubscribedFeeds.AddFeed("Loopback", "http://feed.example/saved.xml");
			settings.SaveAll();
			Assert.IsTrue(File.Exists(Path.Combine(appData, "subscriptions.xml")));

			AppSettings loaded = AppSettings.Load();
			// The reloaded feeds are new objects, so their timed refreshes are switched off again.
			loaded.SubscribedFeeds.RefreshMinutes = 0;
			Assert.IsFalse(loaded.IsNew);
			Assert.AreEqual(7, loaded.AlertPopupTime);
			// 5 default feeds plus the one added make 6.
			Assert.AreEqual(6, loaded.SubscribedFeeds.Feeds.Count);
			Assert.IsNotNull(loaded.SubscribedFeeds.FindFeedByUrl("http://feed.example/saved.xml"));
		}

		[Test]
		public void CoreOpmlExportThenImportSkipsKnownFeeds() {
			RssFeedsCategory root = new RssFeedsCategory("root");
			root.AddFeed("One", "http://feed.example/one.xml");
			// "Sub" is inserted at index 1, after "One", so the import below can check that order
			// is kept.
			root.InsertSubCategory(1, "Sub").AddFeed("Two", "http://feed.example/two.xml");

			StringWriter text = new StringWriter();
			Opml.Serializer.Serialize(text, new Opml(root));
			Opml opml = (Opml)Opml.Serializer.Deserialize(new StringReader(text.ToString()));

			RssFeedsCategory imported = opml.ToRssFeedsCategory(new RssFeedsCategory());
			Assert.IsNotNull(imported.FindFeedByUrl("http://feed.example/two.xml"));
			// Feeds[1] being "Sub" shows categories come back as nodes in their original place.
			Assert.AreEqual("Sub", ((RssFeedNode)imported.Feeds[1]).Name);

			RssFeedsCategory existing = new RssFeedsCategory();
			existing.AddFeed("One", "http://feed.example/one.xml");
			// A feed already in the target category is left out of the imported result.
			Assert.IsNull(opml.ToRssFeedsCategory(existing).FindFeedByUrl("http://feed.example/one.xml"));
		}

		[Test]
		public void CoreSubscriptionAndPageServersAnswerOnLoopback() {
			string subscribed = null;
			SubscriptionServer subscriptions = new SubscriptionServer(url => subscribed = url);
			PageServer pages = new PageServer(() => "<html>current item</html>");
			subscriptions.Start();
			pages.Start();
			try {
				// The feed URL is escaped so its own "?x=1" stays part of the one url parameter;
				// the callback must receive it unescaped.
				string reply = CoreTestServer.Get("http://127.0.0.1:5335/system/pages/subscriptions?url=" + Uri.EscapeDataString("http://feed.example/a.xml?x=1"));
				Assert.AreEqual("http://feed.example/a.xml?x=1", subscribed);
				// The reply is expected to be a page that goes back in the browser history.
				Assert.That(reply, Does.Contain("history.go(-1)"));
				Assert.AreEqual("<html>current item</html>", CoreTestServer.Get(PageServer.REQUEST_URL));
				// A path neither server serves is expected to get 410 Gone.
				WebException gone = Assert.Throws<WebException>(() => CoreTestServer.Get("http://127.0.0.1:12108/other"));
				Assert.AreEqual(HttpStatusCode.Gone, ((HttpWebResponse)gone.Response).StatusCode);
			} finally {
				// Stopped in finally so the fixed ports are free for other tests.
				subscriptions.Stop();
				pages.Stop();
			}
		}

		[Test]
		public void CorePluginInThePluginsFolderIsFoundAndRun() {
			// The plugins folder beside the running executable; created remembers whether the test
			// made it, so only then is it removed.
			string pluginsDir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "plugins");
			bool created = !Directory.Exists(pluginsDir);
			string dll = Path.Combine(pluginsDir, "CoreTestPlugin.dll");
			Directory.CreateDirectory(pluginsDir);
			try {
				CompilerParameters options = new CompilerParameters(new string[] { typeof(Syndication.Extensibility.IBlogThis).Assembly.Location, "System.Xml.dll" }, dll);
				// Compiles a plugin at run time straight into the folder; it stores the XML it is
				// given in AppDomain data so the test can read it back.
				CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
					"public class CoreTestPlugin : Syndication.Extensibility.IBlogThis { public void BlogItem(System.Xml.XmlDocument rss) { System.AppDomain.CurrentDomain.SetData(\"blogged\", rss.OuterXml); } }");
				Assert.IsFalse(compiled.Errors.HasErrors, "plugin compiles");

				SharpReaderPlugin[] plugins = PluginManager.GetPlugins();
				// Exactly one plugin is expected, so the folder must hold no others; its display
				// name is "BlogThis", not the class name.
				Assert.AreEqual(1, plugins.Length);
				Assert.AreEqual("BlogThis", plugins[0].DisplayName);

				RssFeed feed = new RssFeed("plugin", "http://feed.example/plugin.xml");
				Load(feed, Rss(Item("1", "one")));
				// Running the plugin on an item is expected to pass it RSS XML containing that
				// item's title.
				plugins[0].ExecutePlugin(Find(feed, "T1"));
				Assert.That((string)AppDomain.CurrentDomain.GetData("blogged"), Does.Contain("<title>T1</title>"));
			} finally {
				File.Delete(dll);
				if (created) Directory.Delete(pluginsDir, true);
			}
		}

		private delegate void Step(int n);

		[Test]
		public void CoreWorkerRunsTasksInOrderOnItsThread() {
			ArrayList done = new ArrayList();
			ManualResetEvent last = new ManualResetEvent(false);
			Worker worker = new Worker(DuplicateTaskHandling.All, ThreadPriority.BelowNormal);
			// The step runs on the worker's thread, hence the lock; the third step signals the
			// end.
			Step step = n => { lock (done) done.Add(n); if (n == 3) last.Set(); };
			for (int i = 1; i <= 3; i++)
				worker.AddWorkerTask(step, i);
			Assert.IsTrue(last.WaitOne(5000));
			// ToArray(typeof(int)) gives an int[] to compare with the expected order 1, 2, 3.
			Assert.AreEqual(new int[] { 1, 2, 3 }, done.ToArray(typeof(int)));
		}

		[Test]
		public void CoreMLHelperRules() {
			// Both numeric forms resolve: &#65; and &#x41; each give "A".
			Assert.AreEqual("<a> & \" ' A A", MLHelper.ResolveXmlEntities("&lt;a&gt; &amp; &quot; &apos; &#65; &#x41;"));
			// Only one level is resolved: "&amp;lt;" becomes "&lt;", not "<".
			Assert.AreEqual("&lt;b&gt;", MLHelper.ResolveXmlEntities("&amp;lt;b&amp;gt;"));
			Assert.AreEqual("caf\u00e9 \u00a9", MLHelper.ResolveHtmlEntities("caf&eacute; &copy;"));
			Assert.AreEqual("a bold b", MLHelper.RemoveTags("a <b>bold</b> b"));
			// Dangerous tags are matched in any case and disabled by replacing only their "<" with
			// "&lt;".
			Assert.AreEqual("x&lt;script>y&lt;EMBED src=z>", MLHelper.RemoveDangerousTags("x<script>y<EMBED src=z>"));
			string harmless = "x<scripts>y";
			// AreSame checks that an input with nothing to change comes back as the same instance;
			// "scripts" is not taken for "script".
			Assert.AreSame(harmless, MLHelper.RemoveDangerousTags(harmless));
			Assert.AreEqual("a &lt;b>", MLHelper.DeactivateTags("a <b>"));
			// A comment spanning lines and holding a tag is removed whole, leaving the spaces on
			// both sides.
			Assert.AreEqual("a  b", MLHelper.StripComments("a <!-- x\n<link> --> b"));
			// Attribute names match in any case, values may be quoted or not, and a missing
			// attribute gives null.
			Assert.AreEqual("alternate", MLHelper.GetHtmlTagAttribute("<link REL='alternate' href=a.xml>", "rel"));
			Assert.AreEqual("a.xml", MLHelper.GetHtmlTagAttribute("<link rel='alternate' href=a.xml>", "href"));
			Assert.IsNull(MLHelper.GetHtmlTagAttribute("<link href=a.xml>", "type"));
			// Only bare ampersands are escaped: "&&#38;" becomes "&amp;&#38;" and "&lt;" stays.
			Assert.AreEqual("a &amp; b &amp;&#38;&lt;", MLHelper.FixUnescapeAmpersands("a & b &&#38;&lt;"));
			string escaped = "a &amp; b";
			Assert.AreSame(escaped, MLHelper.FixUnescapeAmpersands(escaped));

			// Anchors in any case, with or without quotes and with extra attributes, are all
			// found; Text keeps inner markup and ToString gives the link.
			IList links = MLHelper.FindLinks("<a href=\"http://u/1\">one</a> <A class=x HREF='u2'><b>two</b></A> <a href=u3>three</a>");
			Assert.AreEqual(3, links.Count);
			Assert.AreEqual("http://u/1", ((AHref)links[0]).Link);
			Assert.AreEqual("one", ((AHref)links[0]).Text);
			Assert.AreEqual("u2", ((AHref)links[1]).Link);
			Assert.AreEqual("<b>two</b>", ((AHref)links[1]).Text);
			Assert.AreEqual("u3", links[2].ToString());
		}

		[Test]
		public void CoreEncryptionRoundTripsAndPassesNull() {
			string stored = Encryption.Encrypt("pass<&>word");
			Assert.AreNotEqual("pass<&>word", stored);
			// The stored form differs from the input and uses only Base64 characters; null passes
			// through both ways.
			Assert.That(stored, Does.Match("^[A-Za-z0-9+/=]+$"));
			Assert.AreEqual("pass<&>word", Encryption.Decrypt(stored));
			Assert.IsNull(Encryption.Encrypt(null));
			Assert.IsNull(Encryption.Decrypt(null));
		}

		[Test]
		public void CoreLog4netConfigurationLogsUnderTheAppDataFolder() {
			// log4net is configured from the file next to the test assembly; Shutdown then flushes
			// and closes the file before it is read.
			XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
			LogWrapper.GetLogger(typeof(CoreTests)).Warn("core test log line");
			log4net.LogManager.Shutdown();
			Assert.That(File.ReadAllText(Path.Combine(AppSettings.APP_DATA_PATH, "SharpReader.log")), Does.Contain("core test log line"));

			// The fallback logger's file is opened again after every earlier instance was finalized.
			string cwd = Environment.CurrentDirectory;
			// A new temporary current directory, where the relative "SharpReader.log" below is
			// read.
			Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sharpreader-log-" + Guid.NewGuid().ToString("N"))).FullName;
			try {
				Exception failure = null;
				foreach (string line in new string[] { "first", "second" }) {
					// Each LogWrapper is made on its own thread; an exception there is kept in
					// failure, since it would not reach the test otherwise.
					Thread logging = new Thread(() => { try { new LogWrapper(typeof(CoreTests)).Info(line); } catch (Exception e) { failure = e; } });
					logging.Start();
					logging.Join();
					// Collecting and waiting for finalizers lets the first instance be finalized
					// before the second opens the file again.
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				Assert.IsNull(failure);
				Assert.That(File.ReadAllText("SharpReader.log"), Does.Contain("second"));
			} finally {
				string dir = Environment.CurrentDirectory;
				// The old directory is restored before the temporary one is deleted.
				Environment.CurrentDirectory = cwd;
				Directory.Delete(dir, true);
			}
		}
	}
}
