/*
 * Drives the main window built by SharpReaderApp.CreateMainForm against a local HTTP server that
 * generates each feed from the request path, reaching private handlers and fields by reflection.
 * Each test subscribes to its own path, then pumps the message loop until the tree, the item list
 * or the saved files show the result. One form and one server are shared by all tests, so
 * subscriptions stay visible to later tests and _itemCount must be put back to 2 after any change.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.UI;

namespace SharpReader.Tests {
	/// <summary>
	/// Subscriptions through the main window as SharpReaderApp builds it, with loopback feeds.
	/// </summary>
	[TestFixture]
	public class FeedsTests {
		/// <summary>
		/// Answers every path; its handler runs on the server's thread and reads _itemCount at
		/// request time.
		/// </summary>
		private CoreTestServer _server;
		private SharpReaderForm _form;
		/// <summary>
		/// Number of items in each feed response, read on every request; a test raises it so that a
		/// refresh finds new items.
		/// </summary>
		private int _itemCount = 2;

		[OneTimeSetUp]
		public void Start() {
			_server = new CoreTestServer(context => {
				// Path "/dialog.xml" yields the channel title "Title dialog.xml", and item links
				// that differ per path.
				string path = context.Request.Url.AbsolutePath;
				string items = "";
				for (int i = 1; i <= _itemCount; i++)
					items += "<item><title>i" + i + "</title><link>http://feed.example" + path + i + "</link><description>d</description></item>";
				CoreTestServer.Send(context, "<rss version=\"2.0\"><channel><title>Title" + path.Replace("/", " ") +
					"</title><link>http://feed.example/</link>" + items + "</channel></rss>");
			});
			// no questions at start
			File.WriteAllText(AppSettings.APP_DATA_PATH.Replace('\\', '/') + "/settings.xml", "<SharpReader>" +
				"<ListenOnPort5335>false</ListenOnPort5335><CheckIfDefaultAggregator>false</CheckIfDefaultAggregator></SharpReader>");
			// The settings file is written before CreateMainForm so the form starts from it.
			_form = SharpReaderApp.CreateMainForm();
			_form.Show();
			// Pumps for 300 ms with no exit condition, letting the shown window finish its
			// start-up messages before the first test.
			Pump(() => false, 300);
		}

		[OneTimeTearDown]
		public void Stop() {
			_form.Dispose();
			_server.Dispose();
		}

		/// <summary>
		/// Reads a private field of the shared form by name; a misspelt name makes GetField return
		/// null and fail here with a NullReferenceException.
		/// </summary>
		private object Get(string name) {
			return typeof(SharpReaderForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
		}

		/// <summary>
		/// Invokes a private instance handler; args must match its parameters, and exceptions
		/// arrive wrapped in TargetInvocationException.
		/// </summary>
		private object Call(string name, params object[] args) {
			return typeof(SharpReaderForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, args);
		}

		private TreeView Tree { get { return (TreeView)Get("_treeView"); } }
		private ListView List { get { return (ListView)Get("_listView"); } }
		private AppSettings Settings { get { return (AppSettings)Get("_appSettings"); } }

		/// <summary>
		/// Handles queued window messages every 20 ms until done holds or ms elapse, then checks
		/// done once more so that a condition met on the last pass still counts; callers assert on
		/// the result.
		/// </summary>
		private static bool Pump(Func<bool> done, int ms = 10000) {
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!done() && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		/// <summary>The feed ignores a refresh until its previous one has wholly ended, a moment
		/// after that one's events: ask again until it is queued.</summary>
		private static void RefreshQueued(RssFeed feed, Action refresh) {
			bool queued = false;
			// NodeRefreshQueued is static, so the handler is removed in finally; otherwise it
			// would outlive this call and react to later refreshes.
			NodeActionDelegate started = node => { if (node == feed) queued = true; };
			RssFeed.NodeRefreshQueued += started;
			try {
				// At most 100 tries with 50 ms of pumping each, about five seconds; giving up is
				// silent, and the caller's next Pump assertion then fails.
				for (int i = 0; i < 100 && !queued; i++) {
					refresh();
					Pump(() => queued, 50);
				}
			} finally {
				RssFeed.NodeRefreshQueued -= started;
			}
		}

		/// <summary>File > Open RSS Feed with "Subscribe" checked.</summary>
		private RssFeed SubscribeFromDialog(string path) {
			string url = _server.BaseUrl + path;
			// Queued with BeginInvoke so that it runs from a message loop after
			// miOpenRssFeed_Click has opened the dialog; run directly, it would find no
			// OpenFeedForm yet.
			_form.BeginInvoke(new MethodInvoker(delegate {
				foreach (Form open in Application.OpenForms) {
					if (open is OpenFeedForm) {
						Type type = typeof(OpenFeedForm);
						BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
						((TextBox)type.GetField("_tbRssUrl", flags).GetValue(open)).Text = url;
						((CheckBox)type.GetField("_cbSubscribeToFeed", flags).GetValue(open)).Checked = true;
						((Button)type.GetField("_btOK", flags).GetValue(open)).PerformClick();
					}
				}
			}));
			Call("miOpenRssFeed_Click", null, EventArgs.Empty);
			// The feed must already be in the subscriptions when the call returns.
			RssFeed feed = Settings.SubscribedFeeds.FindFeedByUrl(url);
			Assert.IsNotNull(feed, "subscribed");
			// The name comes from the channel title: "dialog.xml" is requested as "/dialog.xml",
			// which gives "Title dialog.xml".
			Assert.IsTrue(Pump(() => feed.Name == "Title " + path), "named by its title after the refresh");
			return feed;
		}

		[Test]
		public void DialogAndSubscriptionServerSubscribe() {
			RssFeed feed = SubscribeFromDialog("dialog.xml");
			// The feed's Tag holds its tree node, and the node's Tag holds the feed.
			TreeNode node = (TreeNode)feed.Tag;
			Assert.AreSame(Tree.Nodes[0], node.Parent);
			Assert.AreSame(node, Tree.SelectedNode);
			// The node text is the feed name followed by its unread count in brackets.
			Assert.IsTrue(Pump(() => List.Items.Count == 2 && node.Text == "Title dialog.xml (2)"), "items and count shown");

			// the server hands its URL over from its own thread
			Tree.SelectedNode = Tree.Nodes[0];
			int count = Tree.Nodes[0].Nodes.Count;
			NewSubscription(_server.BaseUrl + "dialog.xml");
			// A URL that is already subscribed adds no node and only selects the existing one.
			Assert.IsTrue(Pump(() => Tree.SelectedNode == node), "an existing feed is selected");
			Assert.AreEqual(count, Tree.Nodes[0].Nodes.Count);
			NewSubscription(_server.BaseUrl + "server.xml");
			// Found by pumping, because the handler thread has ended but the UI side may not have
			// run yet.
			Assert.IsTrue(Pump(() => Settings.SubscribedFeeds.FindFeedByUrl(_server.BaseUrl + "server.xml") != null), "subscribed on the UI thread");
			Assert.AreEqual(count + 1, Tree.Nodes[0].Nodes.Count);
		}

		private void NewSubscription(string url) {
			// Runs the handler off the UI thread and waits for it; the UI thread is blocked
			// meanwhile, so any work handed to it runs only during the caller's later Pump.
			Thread thread = new Thread(() => Call("SubscriptionServer_NewSubscription", url));
			thread.Start();
			thread.Join();
		}

		[Test]
		public void RefreshBringsNewItemsToTheCountsAndTheList() {
			RssFeed feed = SubscribeFromDialog("refresh.xml");
			TreeNode node = (TreeNode)feed.Tag;
			Assert.IsTrue(Pump(() => List.Items.Count == 2));
			// The next response carries a third item; finally restores 2 because the server and
			// the form are shared.
			_itemCount = 3;
			try {
				// miRefresh_Click acts on the selected node, which SubscribeFromDialog left on
				// this feed.
				RefreshQueued(feed, () => Call("miRefresh_Click", null, EventArgs.Empty));
				Assert.IsTrue(Pump(() => List.Items.Count == 3 && node.Text.EndsWith("(3)")), "new item listed and counted");

				// a category shown follows the refresh of one of its feeds a little later
				Tree.SelectedNode = Tree.Nodes[0];
				// Counts items over all feeds in the root category; raising _itemCount to 4 adds
				// an item to this feed only, so the list grows by exactly one.
				int listed = List.Items.Count;
				_itemCount = 4;
				RefreshQueued(feed, feed.RefreshContents);
				Assert.IsTrue(Pump(() => List.Items.Count == listed + 1), "category list refreshed");
			} finally {
				_itemCount = 2;
			}
		}

		[Test]
		public void RenameAddCategoryMoveAndSortAreSaved() {
			RssFeed feed = SubscribeFromDialog("organise.xml");
			TreeNode node = (TreeNode)feed.Tag;
			TreeNode root = Tree.Nodes[0];

			Call("miRenameFeed_Click", null, EventArgs.Empty);
			// Ending the label edit stores the name in the model, puts the count back on the node
			// text and turns label editing off again.
			Call("treeView_AfterLabelEdit", Tree, new NodeLabelEditEventArgs(node, "Renamed"));
			Assert.AreEqual("Renamed", feed.Name);
			StringAssert.StartsWith("Renamed (", node.Text);
			Assert.IsFalse(Tree.LabelEdit);

			Tree.SelectedNode = root;
			Call("miAddCategory_Click", null, EventArgs.Empty);
			TreeNode esc = Tree.SelectedNode;
			// A null label is how a cancelled edit arrives.
			Call("treeView_AfterLabelEdit", Tree, new NodeLabelEditEventArgs(esc, null));
			Assert.IsNull(esc.TreeView, "Esc drops the new category");
			Call("miAddCategory_Click", null, EventArgs.Empty);
			TreeNode catNode = Tree.SelectedNode;
			Call("treeView_AfterLabelEdit", Tree, new NodeLabelEditEventArgs(catNode, "Cat"));
			RssFeedsCategory cat = (RssFeedsCategory)catNode.Tag;
			Assert.AreEqual("Cat", cat.Name);
			Assert.AreSame(Settings.SubscribedFeeds, cat.ParentCategory);

			// drag the feed onto the category; not the category into itself
			Assert.IsTrue(Drop(catNode, catNode, DragDropEffects.None), "no drop into its own subtree");
			Assert.IsTrue(Drop(node, catNode, DragDropEffects.Move));
			Assert.AreSame(catNode, node.Parent);
			Assert.AreSame(cat, feed.ParentCategory);
			Assert.Contains(feed, cat.Feeds);
			StringAssert.StartsWith("Cat (", catNode.Text);

			Tree.SelectedNode = root;
			Call("miSortByName_Click", null, EventArgs.Empty);
			// Starting at 1, each node is compared with the one before it, so every neighbouring
			// pair must be in case-insensitive current-culture order.
			for (int i = 1; i < root.Nodes.Count; i++) {
				Assert.AreSame(root.Nodes[i].Tag, Settings.SubscribedFeeds.Feeds[i], "tree and model in one order");
				Assert.LessOrEqual(string.Compare(((RssFeedNode)root.Nodes[i - 1].Tag).Name, ((RssFeedNode)root.Nodes[i].Tag).Name,
					StringComparison.CurrentCultureIgnoreCase), 0);
			}

			catNode.Collapse();
			// TreeState lists expanded categories as the name between a tab and a newline.
			Assert.IsFalse(Settings.Form.TreeState.Contains("\tCat\n"));
			catNode.Expand();
			StringAssert.Contains("\tCat\n", Settings.Form.TreeState);

			// The auto-save tick writes subscriptions.xml; the check expects the renamed feed
			// nested in Cat with a four-space indent, after line endings are normalised to \n.
			Call("tmrAutoSave_Tick", null, EventArgs.Empty);
			string saved = File.ReadAllText(AppSettings.APP_DATA_PATH.Replace('\\', '/') + "/subscriptions.xml");
			StringAssert.Contains("<RssFeedsCategory name=\"Cat\">\n    <RssFeed name=\"Renamed\"", saved.Replace("\r\n", "\n"));
		}

		/// <summary>Drags node over target and drops it there; true when the drag showed the effect.</summary>
		private bool Drop(TreeNode node, TreeNode target, DragDropEffects expected) {
			// Two pixels inside the target's bounds, converted to screen coordinates, which is
			// what DragEventArgs carries.
			Point p = Tree.PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
			// The drag allows only Move and starts with no effect, so DragOver must set Effect
			// itself.
			DragEventArgs e = new DragEventArgs(new DataObject(node), 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.None);
			Call("treeView_DragOver", Tree, e);
			if (e.Effect != expected) return false;
			if (e.Effect != DragDropEffects.None)
				Call("treeView_DragDrop", Tree, e);
			return true;
		}
	}
}
