/*
 * Exercises the item list of the main window. Each test loads its own path from a local server
 * that always returns the same three items, subscribes to it, and then drives private handlers by
 * reflection. The items come in feed order b, a, c with pubDate days 3, 1 and 2, and the sort and
 * filter tests rely on that order. RssItem.Filter is static, so it is reset when the fixture ends.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.Subscriptionserver;
using SharpReader.UI;

namespace SharpReader.Tests {
	/// <summary>
	/// The item list and its commands, through the main window as SharpReaderApp builds it; each
	/// test opens its own loopback feed from the address box and subscribes to it.
	/// </summary>
	[TestFixture]
	public class ItemsTests {
		private CoreTestServer _server;
		private SharpReaderForm _form;

		[OneTimeSetUp]
		public void Start() {
			_server = new CoreTestServer(context => CoreTestServer.Send(context,
				"<rss version=\"2.0\"><channel><title>Items</title><link>http://feed.example/</link>" +
				Item("b", 3) + Item("a", 1) + Item("c", 2) + "</channel></rss>"));
			_form = SharpReaderApp.CreateMainForm();
			((AppSettings)Get("_appSettings")).CheckIfDefaultAggregator = false;
			_form.Show();
			Pump(() => false, 300);
		}

		[OneTimeTearDown]
		public void Stop() {
			// The filter is static, so it goes back to the empty filter and does not reach other
			// fixtures.
			RssItem.Filter = RssItemFilter.EMPTY_FILTER;
			_form.Dispose();
			_server.Dispose();
		}

		/// <summary>
		/// day is written after a literal "0", so only 1 to 9 gives a two-digit day.
		/// </summary>
		private static string Item(string id, int day) {
			return "<item><title>T" + id + "</title><link>http://feed.example/" + id + "</link><description>text " + id +
				"</description><pubDate>0" + day + " Jan 2024 10:00:00 GMT</pubDate></item>";
		}

		private object Get(string name) {
			return typeof(SharpReaderForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
		}

		private object Call(string name, params object[] args) {
			// Includes Static so that static members such as FixUrl can be reached; Invoke ignores
			// _form for those.
			return typeof(SharpReaderForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(_form, args);
		}

		private ListView List { get { return (ListView)Get("_listView"); } }
		private TreeView Tree { get { return (TreeView)Get("_treeView"); } }

		private static bool Pump(Func<bool> done, int ms = 10000) {
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!done() && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		/// <summary>
		/// Enter in the address box, then File > Subscribe: the feed's node is selected and its items listed.
		/// </summary>
		private RssFeed Subscribe(string path) {
			string url = _server.BaseUrl + path;
			bool refreshed = false;
			// Matched on the URL because NodeRefreshComplete is static and fires for every feed.
			NodeRefreshCompleteDelegate complete = (feed, changed) => { if (feed.Url == url) refreshed = true; };
			RssFeed.NodeRefreshComplete += complete;
			try {
				((TextBox)Get("_tbRssUrl")).Text = url;
				// Enter loads the URL as the current feed, not yet subscribed; the test waits for
				// its refresh before subscribing.
				Call("tbRssUrl_KeyDown", null, new KeyEventArgs(Keys.Enter));
				Assert.IsTrue(Pump(() => refreshed), "feed refreshed");
			} finally {
				RssFeed.NodeRefreshComplete -= complete;
			}
			Call("miSubscribeToCurrentFeed_Click", null, EventArgs.Empty);
			// After subscribing, _currentFeedNode is the subscribed feed.
			RssFeed rssFeed = (RssFeed)Get("_currentFeedNode");
			Assert.AreEqual(url, rssFeed.Url);
			Assert.AreEqual(3, List.Items.Count);
			return rssFeed;
		}

		private string Titles() {
			string titles = "";
			foreach (ListViewItem lvItem in List.Items)
				titles += lvItem.Text;
			return titles;
		}

		private void Select(int index) {
			// Clears the selection first so that only one item is selected, and sets focus as well
			// because the tests read FocusedItem.
			List.SelectedItems.Clear();
			List.Items[index].Focused = true;
			List.Items[index].Selected = true;
		}

		[Test]
		public void SelectingShowsItemAndMarksItRead() {
			RssFeed feed = Subscribe("select.xml");
			TreeNode node = (TreeNode)feed.Tag;
			StringAssert.EndsWith("(3)", node.Text);
			Select(0);
			// the pane is sent to the page server, which serves the item's page
			Assert.IsTrue(Pump(() => ((string)Call("GetCurrentItemHtml")).Contains("text b")), "item page made");
			Assert.IsTrue(Pump(() => ((AxSHDocVw.AxWebBrowser)Get("_webBrowser")).LocationURL == PageServer.REQUEST_URL), "page shown");
			RssItem item = (RssItem)List.Items[0].Tag;
			// Items are marked read only after a delay, so this is pumped instead of checked at
			// once.
			Assert.IsTrue(Pump(() => item.IsRead), "marked read after its delay");
			StringAssert.EndsWith("(2)", node.Text);
			// The same image index that MarkAllReadAndUnreadChangeListAndTree expects for read
			// items.
			Assert.AreEqual(4, List.Items[0].ImageIndex);

			// a double click changes the selection, then activates the item: its link stays in the pane
			Select(1);
			Call("listView_ItemActivate", null, EventArgs.Empty);
			Pump(() => false, 500);
			StringAssert.DoesNotContain(((RssItem)List.Items[1].Tag).Description, (string)Call("GetCurrentItemHtml"));
		}

		[Test]
		public void MarkAllReadAndUnreadChangeListAndTree() {
			RssFeed feed = Subscribe("markall.xml");
			TreeNode node = (TreeNode)feed.Tag;
			Call("miMarkAllItemsRead_Click", null, EventArgs.Empty);
			// With no unread items the node shows the bare name, without a bracketed count.
			Assert.AreEqual(feed.Name, node.Text);
			foreach (ListViewItem lvItem in List.Items)
				Assert.AreEqual(4, lvItem.ImageIndex);
			Call("miMarkAllItemsUnread_Click", null, EventArgs.Empty);
			StringAssert.EndsWith("(3)", node.Text);
			Select(1);
			Call("miMarkRead_Click", null, EventArgs.Empty);
			Assert.IsTrue(((RssItem)List.Items[1].Tag).IsRead);
			StringAssert.EndsWith("(2)", node.Text);
		}

		[Test]
		public void DeleteAllKeepsLockedItem() {
			Subscribe("delete.xml");
			// Index 2 is Tc, the locked item and so the only one left.
			Select(2);
			Call("miLockItem_Click", null, EventArgs.Empty);
			Call("miDeleteAllItems_Click", null, EventArgs.Empty);
			Assert.AreEqual("Tc", Titles());
		}

		[Test]
		public void ColumnClickSortsAndRemoveSortOrderRestores() {
			Subscribe("sort.xml");
			Assert.AreEqual("TbTaTc", Titles());
			// Column 0 sorts by title and a second click reverses it; column 1 gives a, c, b, the
			// order of pubDate days 1, 2 and 3.
			Call("listView_ColumnClick", null, new ColumnClickEventArgs(0));
			Assert.AreEqual("TaTbTc", Titles());
			Call("listView_ColumnClick", null, new ColumnClickEventArgs(0));
			Assert.AreEqual("TcTbTa", Titles());
			Call("listView_ColumnClick", null, new ColumnClickEventArgs(1));
			Assert.AreEqual("TaTcTb", Titles());
			Call("miRemoveSortOrder_Click", null, EventArgs.Empty);
			Assert.AreEqual("TbTaTc", Titles());
		}

		[Test]
		public void FilterOnTextAndOnUnreadOnly() {
			Subscribe("filter.xml");
			Select(0);
			// Tb is now read, so the unread-only filter keeps Ta and Tc.
			Call("miMarkRead_Click", null, EventArgs.Empty);
			TextBox tbFilter = (TextBox)Get("_tbFilter");
			try {
				((GroupBox)Get("_gbFilter")).Visible = true;
				// Only item c's description contains "text c".
				tbFilter.Text = "text c";
				Call("filter_KeyDown", tbFilter, new KeyEventArgs(Keys.Enter));
				Assert.AreEqual("Tc", Titles());
				tbFilter.Text = "";
				((CheckBox)Get("_cbUnreadOnly")).Checked = true;
				Call("filter_KeyDown", tbFilter, new KeyEventArgs(Keys.Enter));
				Assert.AreEqual("TaTc", Titles());
			} finally {
				((CheckBox)Get("_cbUnreadOnly")).Checked = false;
				((GroupBox)Get("_gbFilter")).Visible = false;
				// Re-applies the cleared controls so the next test sees an unfiltered list.
				Call("UpdateFilter");
			}
		}

		[Test]
		public void NextUnreadMovesOnToTheNextFeed() {
			RssFeed unread = Subscribe("next-unread.xml");
			RssFeed read = Subscribe("next-read.xml");
			Call("miMarkAllItemsRead_Click", null, EventArgs.Empty);
			// feeds are inserted at the top: the read feed comes first
			Select(2);
			// Starting from the last item of the fully read feed, the search moves on to the next
			// feed's node and focuses its first unread item; the second call advances to index 1
			// in that feed.
			Call("GotoUnreadItem", true);
			Assert.AreSame(unread.Tag, Tree.SelectedNode);
			Assert.AreEqual(0, List.FocusedItem.Index);
			Call("GotoUnreadItem", true);
			Assert.AreEqual(1, List.FocusedItem.Index);
			Assert.IsTrue(((RssItem)List.FocusedItem.Tag).IsUnreadOrUpdated);
		}

		[Test]
		public void BlankAddressStaysBlank() {
			// Blank input stays blank instead of being completed the way a bare word is.
			Assert.AreEqual("", Call("FixUrl", ""));
			Assert.AreEqual("http://www.x.com", Call("FixUrl", "x"));
		}
	}
}
