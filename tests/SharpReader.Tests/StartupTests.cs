/*
 * Runs the real start-up path twice on a prepared data folder. The first run checks that
 * subscriptions.xml appears as the tree, changes a feed and the window size, and exits through the
 * File menu, which must save both; the second run checks that the changes come back. Another test
 * starts SharpReaderApp.Main with a URL argument and checks the address box and the list. Each run
 * owns its message loop, so checks run from events, and failures are kept and rethrown after the
 * loop ends.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.UI;

namespace SharpReader.Tests {
	/// <summary>
	/// Start-up as SharpReaderApp does it, File > Exit, and the next start.
	/// </summary>
	[TestFixture]
	public class StartupTests {
		private const string Feed = "<rss version=\"2.0\"><channel><title>Alpha</title>" +
			"<item><title>one</title><link>http://feed.example/1</link></item>" +
			"<item><title>two</title><link>http://feed.example/2</link></item></channel></rss>";

		/// <summary>Starts the program's main window, runs the check on it, then ends it by File > Exit.</summary>
		private static void Start(Action<SharpReaderForm, TreeView> whileOpen) {
			SharpReaderForm form = SharpReaderApp.CreateMainForm();
			Exception failure = null;
			// The check runs from Shown, once the window is up; an exception is kept rather than
			// thrown inside the loop, so Exit still runs and the window closes.
			form.Shown += delegate {
				try {
					whileOpen(form, FindTree(form));
				} catch (Exception e) {
					failure = e;
				}
				MenuItem file = form.Menu.MenuItems[0];
				// The last item of the File menu is taken as Exit.
				file.MenuItems[file.MenuItems.Count - 1].PerformClick();
			};
			// Blocks until the window closes.
			Application.Run(form);
			Assert.That(form.IsDisposed, "File > Exit closes the window");
			if (failure != null)
				throw failure;
		}

		private static TreeView FindTree(Control control) {
			foreach (Control child in control.Controls) {
				// Depth-first search that returns the first TreeView under control, or null if
				// there is none.
				TreeView tree = child as TreeView ?? FindTree(child);
				if (tree != null) return tree;
			}
			return null;
		}

		[Test, Timeout(60000)]
		public void StartShowsTheSubscriptionsAndExitSavesThemForTheNextStart() {
			string data = AppSettings.APP_DATA_PATH.Replace('\\', '/');
			// Removes saved xml files and the cache so the run starts only from the files written
			// below.
			foreach (string file in Directory.GetFiles(data, "*.xml*"))
				File.Delete(file);
			if (Directory.Exists(data + "/cache"))
				Directory.Delete(data + "/cache", true);
			// no refresh timers (no refreshMinutes), no questions at start
			File.WriteAllText(data + "/subscriptions.xml", "<feeds name=\"Test Feeds\">" +
				"<RssFeed name=\"Alpha\" url=\"http://127.0.0.1:9/alpha.xml\" />" +
				"<RssFeedsCategory name=\"Sub\"><RssFeed name=\"Beta\" url=\"http://127.0.0.1:9/beta.xml\" /></RssFeedsCategory></feeds>");
			File.WriteAllText(data + "/settings.xml", "<SharpReader><ListenOnPort5335>false</ListenOnPort5335>" +
				"<CheckIfDefaultAggregator>false</CheckIfDefaultAggregator></SharpReader>");

			Start((form, tree) => {
				TreeNode root = tree.Nodes[0];
				Assert.That(root.Text, Is.EqualTo("Test Feeds"));
				Assert.That(root.Nodes[0].Text, Is.EqualTo("Alpha"));
				Assert.That(root.Nodes[1].Nodes[0].Text, Is.EqualTo("Beta"));
				RssFeed alpha = (RssFeed)root.Nodes[0].Tag;
				byte[] bytes = Encoding.UTF8.GetBytes(Feed);
				// Loads the two items straight from bytes, so nothing is fetched over the network.
				alpha.LoadFeedData(bytes, bytes.Length, null, null, null);
				alpha.Name = "Alpha renamed";
				form.Size = new Size(700, 500);
			});
			Assert.That(File.ReadAllText(data + "/subscriptions.xml"), Does.Contain("Alpha renamed"));
			Assert.That(File.ReadAllText(data + "/settings.xml"), Does.Contain("<Width>700</Width>"));

			Start((form, tree) => {
				TreeNode root = tree.Nodes[0];
				// The two items loaded in the first run come back unread and are counted on the
				// feed and on the root; Sub has no items and so no count.
				Assert.That(root.Text, Is.EqualTo("Test Feeds (2)"));
				Assert.That(root.Nodes[0].Text, Is.EqualTo("Alpha renamed (2)"));
				Assert.That(root.Nodes[1].Text, Is.EqualTo("Sub"));
				Assert.That(form.Size, Is.EqualTo(new Size(700, 500)));
			});
		}

		private static T Field<T>(object form, string name) {
			return (T)typeof(SharpReaderForm).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
		}

		[Test, Timeout(60000)]
		public void AUrlGivenOnTheCommandLineIsShownReadyToSubscribe() {
			File.WriteAllText(AppSettings.APP_DATA_PATH.Replace('\\', '/') + "/settings.xml", "<SharpReader><ListenOnPort5335>false</ListenOnPort5335>" +
				"<CheckIfDefaultAggregator>false</CheckIfDefaultAggregator></SharpReader>");
			using (CoreTestServer server = new CoreTestServer(context => CoreTestServer.Send(context, Feed))) {
				string url = server.BaseUrl + "command-line.xml";
				DateTime deadline = DateTime.Now.AddSeconds(20);
				Exception failure = null;
				// A forms timer ticks on the UI thread of the loop that Main starts and polls
				// every 100 ms, because Main blocks until the window closes.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += delegate {
					SharpReaderForm form = null;
					foreach (Form open in Application.OpenForms)
						form = open as SharpReaderForm ?? form;
					// Waits until two items are listed or 20 seconds have passed; after the
					// deadline the assertions run anyway and report the failure.
					if (form == null || (Field<ListView>(form, "_listView").Items.Count < 2 && DateTime.Now < deadline)) return;
					// Disposed first so that no later tick runs the check again.
					timer.Dispose();
					try {
						Assert.That(Field<TextBox>(form, "_tbRssUrl").Text, Is.EqualTo(url));
						Assert.That(Field<ListView>(form, "_listView").Items.Count, Is.EqualTo(2));
						Assert.That(Field<Button>(form, "_btSubscribe").Enabled, Is.True);
					} catch (Exception e) {
						failure = e;
					}
					MenuItem file = form.Menu.MenuItems[0];
					file.MenuItems[file.MenuItems.Count - 1].PerformClick();
				};
				timer.Start();
				// The inner array is Main's single string[] argument, holding the URL.
				typeof(SharpReaderApp).GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { new[] { url } });
				if (failure != null)
					throw failure;
			}
		}
	}
}
