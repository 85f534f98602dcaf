/*
 * NUnit fixture that checks the feed parser and tries out framework behaviour. RSS tests go
 * through parseRss, which parses a string and copies the channel title into the feed name, and
 * assert on the item list and the name. Several tests only print what XmlTextReader, Regex, date
 * parsing or string comparison do, and pass unless something throws. RemoveDangerousTags and the
 * href regex are defined here and checked by assertions. AsyncRequest waits on a ManualResetEvent
 * that the completion callback WebRequestComplete sets.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using SharpReader.Rssreader;
using SharpReader.Model;
using SharpReader.IO;
using NUnit.Framework;

namespace SharpReader.Test {
	[TestFixture]
	public class RssReaderTest {
		[SetUp]
		public void Init() {

		}

		[TearDown]
		public void CleanUp() {

		}

		# region Testing RssFeedReader

		static UTF8Encoding utf8encoding = new UTF8Encoding();
		static string TEST_FILE_NAME = Directory.GetCurrentDirectory() + "\\testfile.xml";

		private static void createTestFile(string contents)
		{
			// File.CreateText overwrites any existing file, and the finally block closes the
			// writer even if Write throws.
			StreamWriter sw = File.CreateText(TEST_FILE_NAME);
			try {
				sw.Write(contents);
			}
			finally {
				sw.Close();
			}
		}

		private static void removeTestFile() {
			File.Delete(TEST_FILE_NAME);
		}

		private RssFeed parseRss(string rss) {
			// UTF-8 bytes in memory let each test feed the parser a literal string with no file on
			// disk.
			Stream rssStream = new MemoryStream(utf8encoding.GetBytes(rss));

			RssFeed feed = new RssFeed(null, null);
			FeedReader fr = new FeedReader(null);
			feed.Contents = fr.ReadFeed(rssStream);
			// Name always comes from the parsed channel title, so tests can check the title
			// through feed.Name.
			feed.Name = feed.Contents.Title;

			return feed;
		}
		
		[Test]
		public void emptyRssDoc() {
			RssFeed feed = parseRss("<rss></rss>");

			Assert.AreEqual(0, feed.Contents.Items.Count);
			// The expected value is "" rather than null, so ReadFeed must give an empty title when
			// the channel has none.
			Assert.AreEqual("", feed.Name);
		}

		[Test]
		public void titleOnly() {
			RssFeed feed = parseRss("<rss><channel><title>whatever</title></channel></rss>");

			Assert.AreEqual(0, feed.Contents.Items.Count);
			Assert.AreEqual("whatever", feed.Name);
		}

		[Test]
		public void oneItem() {
			RssFeed feed = parseRss("<rss><channel>" + 
				"<item><title>TTT</title><link>LLL</link><description>DDD</description></item>" +
				"</channel></rss>");

			// An item's title does not become the feed name; only a channel-level title counts.
			Assert.AreEqual("", feed.Name);
			Assert.AreEqual(1, feed.Contents.Items.Count);

			RssItem item = (RssItem) feed.Contents.Items[0];

			Assert.AreEqual("TTT", item.Title);
			Assert.AreEqual("LLL", item.Link);
			Assert.AreEqual("DDD", item.Description);
		}

		[Test]
		public void twoItems() {
			// Whitespace between elements must not add items or change values; the count stays 2.
			RssFeed feed = parseRss("<rss> <channel> " +
				" <title>whatever</title> " +
				" <item>" +
				"   <title>TTT1</title>" +
				"   <link>LLL1</link>" +
				"   <description>DDD1</description>" +
				"  </item>" +
				"  <item>" +
				"   <title>TTT2</title>" +
				"   <link>LLL2</link>" +
				"   <description>DDD2</description>" +
				"  </item>" +
				" </channel></rss>");

			Assert.AreEqual("whatever", feed.Name);
			Assert.AreEqual(2, feed.Contents.Items.Count);

			RssItem item = (RssItem) feed.Contents.Items[0];
			Assert.AreEqual("TTT1", item.Title);
			Assert.AreEqual("LLL1", item.Link);
			Assert.AreEqual("DDD1", item.Description);

			item = (RssItem)feed.Contents.Items[1];
			Assert.AreEqual("TTT2", item.Title);
			Assert.AreEqual("LLL2", item.Link);
			Assert.AreEqual("DDD2", item.Description);
		}

		#endregion

		[Test]
		public void testRegex() {
			// The pattern matches '<', any run without angle brackets, then '>'; it has no capture
			// groups, so Split on "a<b>cd<d>e" gives "a", "cd" and "e".
			Regex r = new Regex("[<][^<>]*[>]");
			String [] ats = r.Split("a<b>cd<d>e");

			foreach (String s in ats) {
				Console.WriteLine(s);
			}
		}

		[Test]
		public void testXmlReader() {
			string xml = "<a><!-- hello --><b1><c1>c1-content</c1><d1/>" + 
				"<e1>e1-content</e1></b1><b2><c2>c2-content</c2><de2/>" +
				"<e2>e2-content</e2></b2></a>";
			Stream xmlStream = new MemoryStream(utf8encoding.GetBytes(xml));

			XmlTextReader xtr = new XmlTextReader(xmlStream);
			// With no resolver, external entities and DTDs are not fetched.
			xtr.XmlResolver = null;

			// Whitespace-only nodes are dropped, so MoveToContent and Read land on elements and
			// text.
			xtr.WhitespaceHandling = WhitespaceHandling.None;

			xtr.MoveToContent();					// <a>
			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);
			
			xtr.Read();

			xtr.MoveToContent();					// <b1>
			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);

			xtr.Read();

			xtr.MoveToContent();					// <c1>
			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);
			Console.WriteLine(xtr.ReadString());	// c1-content

			// After ReadString the reader sits on the node that ended the text, and this line
			// shows where that is.
			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);

			xtr.Skip();								// get to next element

			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);
			Console.WriteLine(xtr.ReadString());	// e1-content
			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);

			xtr.Skip();

			Console.WriteLine(xtr.Name + "\t" + xtr.NodeType);
		}

		[Test]
		public void testXmlFile() {
			// Reads the test data's test.xml beside the test assembly; the test fails if that file is not there.
			using(Stream xmlStream = File.OpenRead(Path.Combine(TestContext.CurrentContext.TestDirectory, "data", "test.xml"))) {
				// Same steps as parseRss but from a file; with no assertions, the test passes if
				// parsing does not throw.
				RssFeed feed = new RssFeed(null, null);
				FeedReader fr = new FeedReader(null);
				feed.Contents = fr.ReadFeed(xmlStream);
				feed.Name = feed.Contents.Title;
			}
		}

		[Test]
		public void TestEquality() {
			string a = "abc";
			string _b = "ab";
			string b = _b + "c";
			// String == compares contents, so "abc" equals the concatenated "ab" + "c".
			Console.WriteLine("string equality: " + (a == b));
			object aoref = (object)a;
			object boref = (object)b;
			// Cast to object, == compares references, so this shows whether both variables point
			// to one instance.
			Console.WriteLine("object equality: " + (aoref == boref));
		}

		[Test]
		public void TestRemoveDangerousTags() {
			Assert.AreEqual("x&lt;script >y", RemoveDangerousTags("x<script >y"));
			Assert.AreEqual("x&lt;script>y", RemoveDangerousTags("x<script>y"));
			Assert.AreEqual("x&lt;object >y", RemoveDangerousTags("x<object >y"));
			Assert.AreEqual("x&lt;body >y", RemoveDangerousTags("x<body >y"));
			Assert.AreEqual("x&lt;meta >y", RemoveDangerousTags("x<meta >y"));
			Assert.AreEqual("x&lt;embed >y", RemoveDangerousTags("x<embed >y"));
			Assert.AreEqual("x<xyz >y", RemoveDangerousTags("x<xyz >y"));
		}

		/// <summary>
		/// Matches '&lt;' followed by one of five tag names in any case, then whitespace or '&gt;';
		/// "&lt;xyz &gt;" and "&lt;scripts" do not match, because the name must be followed by one
		/// of those characters.
		/// </summary>
		private static readonly Regex DANGEROUS_TAGS_REGEX = new Regex(@"\<(?:script|object|meta|body|embed)[\s\>]", RegexOptions.IgnoreCase|RegexOptions.Compiled);

		public static string RemoveDangerousTags(string aHtmlString) {
			// When nothing matches, the input string is returned unchanged and no replacement
			// runs.
			if (!DANGEROUS_TAGS_REGEX.IsMatch(aHtmlString)) return aHtmlString;

			return DANGEROUS_TAGS_REGEX.Replace(aHtmlString, new MatchEvaluator(DeactivateTag));
		}

		private static string DeactivateTag(Match match) {
			// Drops only the leading '<' and keeps the rest of the match, so "<script>" becomes
			// "&lt;script>" and the browser no longer sees a tag opening.
			return "&lt;" + match.ToString().Substring(1);
		}

		[Test]
		public void TestParseDate() {
			Console.WriteLine(FeedReader.ParseDate("10 Jun 2003 20:19:44 PDT"));
		}

		[Test]
		public void TestParseDateExact() {
			// "zz" reads the signed hour offset "-07"; ParseExact throws FormatException if the
			// text does not fit the pattern, which fails the test.
			DateTime.ParseExact("2003-05-30T03:01:03-07", "yyyy'-'MM'-'dd'T'HH':'mm':'sszz", new CultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces);
		}

		/// <summary>
		/// Starts unset; only WebRequestComplete sets it, and AsyncRequest waits on it.
		/// </summary>
		private ManualResetEvent _requestDone = new ManualResetEvent(false);

		[Test]
		public void AsyncRequest() {
			// Served on loopback; the test waits (bounded) for the completion callback.
			using (SharpReader.Tests.CoreTestServer server = new SharpReader.Tests.CoreTestServer(c => SharpReader.Tests.CoreTestServer.Send(c, "hello"))) {
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(server.BaseUrl);
			// The two callbacks report the result; displayThreadInfo in both places shows which
			// thread each one runs on.
			AsyncWebRequest.Get(req, new RequestCompleteCallback(WebRequestComplete), new ExceptionCallback(WebRequestException),
				null, null, null, null);

			Console.WriteLine("Async Request started");
			displayThreadInfo();
			// WaitOne returns false after 10 seconds; WebRequestException does not set the event,
			// so a failed request also shows up here as a timeout.
			Assert.IsTrue(_requestDone.WaitOne(10000), "request completed");
			}
		}

		private static void displayThreadInfo() {
			Thread ct = Thread.CurrentThread;
			// The thread's hash code serves as an identifier for comparing threads, and
			// IsThreadPoolThread shows whether the callback came from the pool.
			Console.WriteLine("Current Thread = " + ct.GetHashCode() + "\t" + ct.IsThreadPoolThread);
		}

		private void WebRequestComplete(byte[] dataBuffer, int dataLength, string lastModified,
			string eTag, string newUrl) {
			// Only the first dataLength bytes are wrapped, since the buffer can be larger than the
			// data; false makes the stream read-only.
			MemoryStream ms = new MemoryStream(dataBuffer, 0, dataLength, false);

			Console.WriteLine("Request Complete");
			Console.WriteLine("LastModified = {0} ; ETag = {1}", lastModified, eTag);
			displayThreadInfo();
			using (StreamReader sr = new StreamReader(ms)) {
				// ReadLine returns null at the end of the stream, which ends the loop.
				for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
					Console.WriteLine(line);
			}
			// Signalled only after the body is printed, so the waiting test sees the full output.
			_requestDone.Set();
		}

		private void WebRequestException(Exception e) {
			Console.WriteLine("EXCEPTION " + e + "\n" + e.StackTrace);
			displayThreadInfo();
		}

		private static readonly Regex HTML_A_HREF_REGEX = new Regex("<a\\s([^>]+\\s)?href\\s*=\\s*(?:\"(?<1>[^\"]*)\"|'(?<1>[^']*)'|(?<1>\\S+))(\\s[^>]+)?>",
			RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
		
		[Test]
		public void testAHrefRegex() {
			string test = "<a href=\"http://url\">";
			Assert.AreEqual("http://url", HTML_A_HREF_REGEX.Match(test).Groups[1].ToString());
			test = "<a href='http://url'>";
			Assert.AreEqual("http://url", HTML_A_HREF_REGEX.Match(test).Groups[1].ToString());
			test = "<a href=http://url>";
			Assert.AreEqual("http://url", HTML_A_HREF_REGEX.Match(test).Groups[1].ToString());
			test = "<a abc=def href='http://url'>";
			Assert.AreEqual("http://url", HTML_A_HREF_REGEX.Match(test).Groups[1].ToString());
			test = "<a href='http://url' abc=def>";
			Assert.AreEqual("http://url", HTML_A_HREF_REGEX.Match(test).Groups[1].ToString());
			test = "<a xyz=abc href='http://url' abc=def/>";
			Assert.AreEqual("http://url", HTML_A_HREF_REGEX.Match(test).Groups[1].ToString());
		}

		[Test]
		public void testXmlDepth()
		{
			// CRLF line breaks and indentation give the reader whitespace nodes and several line
			// numbers to report.
			string xml = "<book> \r\n" +
				"  <misc name=\"hello\">\r\n" +
				"    <style>paperback</style> \r\n" +
				"    <pages>240</pages>\r\n" +
				"  </misc> \r\n" +
				"</book>";

			NameTable nt = new NameTable();
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
			XmlParserContext context = new XmlParserContext(null, nsmgr, null,
				XmlSpace.None);

			// Parsing as an Element fragment with a parser context lets the string be read without
			// an XML declaration.
			XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, context);

			Console.WriteLine(xml);
			
			// Whitespace nodes are read but not printed, since the switch handles only text, start
			// tags and end tags; depth runs book 0, misc 1, style 2, its text 3.
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Text:

						Console.Write("{0} {1},{2}  ", reader.Depth, reader.LineNumber, reader.LinePosition);
						Console.WriteLine("  {0}", reader.Value);
						break;

					case XmlNodeType.Element:

						Console.Write("{0} {1},{2}  ", reader.Depth, reader.LineNumber, reader.LinePosition);
						Console.WriteLine("<{0}>", reader.Name);
						break;

					case XmlNodeType.EndElement:

						Console.Write("{0} {1},{2}  ", reader.Depth, reader.LineNumber, reader.LinePosition);
						Console.WriteLine("</{0}>", reader.Name);
						break;
				}
			}

			reader.Close();
		}
	}
}
