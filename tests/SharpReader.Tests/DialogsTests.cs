/*
 * Drives the main window and its dialogs as a user would, through private members reached by
 * reflection. Get reads a named private field, Call invokes a private method and Click calls a
 * handler with a null sender. A modal dialog blocks the code that opens it, so Answer arms a
 * WinForms timer beforehand; its tick runs inside the dialog's modal loop, finds the visible form
 * and acts on it. Each test gets a new main form with the default-aggregator check off, and
 * TearDown clears the static proxy settings so they don't carry into other tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;
using SharpReader.IO;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.UI;

namespace SharpReader.Tests {
	[TestFixture]
	public class DialogsTests {
		private SharpReaderForm _form;
		private AppSettings _settings;

		[SetUp]
		public void OpenForm() {
			_form = SharpReaderApp.CreateMainForm();
			_settings = Get<AppSettings>(_form, "_appSettings");
			_settings.CheckIfDefaultAggregator = false;
		}

		[TearDown]
		public void CloseForm() {
			AsyncWebRequest.ProxySettings = null;
			_form.Dispose();
		}

		private static T Get<T>(object o, string field) {
			// GetField returns null for an unknown name, so a misspelt field fails here with a
			// NullReferenceException.
			return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private void Call(string method, params object[] args) {
			typeof(SharpReaderForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, args);
		}

		private void Click(string handler) {
			Call(handler, null, EventArgs.Empty);
		}

		// Acts on the first dialog of type T (and class name typeName, if given) that opens, from inside its modal loop.
		private static IDisposable Answer<T>(Action<T> act, string typeName = null) where T : Form {
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form form in Application.OpenForms) {
					if (form is T && form.Visible && (typeName == null || form.GetType().Name == typeName)) {
						// Disposed before act so the tick can't fire again while act runs a nested
						// modal loop, e.g. a message box.
						timer.Dispose();
						act((T)form);
						return;
					}
				}
			};
			timer.Start();
			// Returned so a test can dispose the timer when the dialog is expected never to open.
			return timer;
		}

		private static void PumpUntil(Func<bool> done) {
			DateTime deadline = DateTime.Now.AddSeconds(20);
			while (!done() && DateTime.Now < deadline) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			// Asserting after the loop turns the 20-second deadline into a failure rather than a
			// silent pass.
			Assert.That(done(), Is.True);
		}

		private void SetOptions(Action<SettingsForm> change) {
			Answer<SettingsForm>(dialog => {
				change(dialog);
				Get<Button>(dialog, "_btnOK").PerformClick();
			});
			// The Answer is armed first because the handler shows the dialog modally and returns
			// only once it is closed.
			Click("miOptions_Click");
		}

		[Test]
		public void OptionsApplyFontProxyAndServerAndSaveThem() {
			Font font = new Font(FontFamily.GenericMonospace, 11);
			bool warned = false, keptOpen = false;
			SetOptions(dialog => {
				Get<FontWrapper>(dialog, "_fontWrapper").Font = font;
				Get<CheckBox>(dialog, "_cbUseProxy").Checked = true;
				Get<TextBox>(dialog, "_tbProxyAddress").Text = "proxy.example";
				// 99999 is past 65535; the OK click below is expected to show a message box,
				// answered by the nested Answer, and leave the dialog open.
				Get<TextBox>(dialog, "_tbProxyPort").Text = "99999";
				Answer<Form>(box => { warned = true; box.Close(); }, "MessageBoxForm");
				Get<Button>(dialog, "_btnOK").PerformClick();
				keptOpen = dialog.Visible && dialog.DialogResult == DialogResult.None;
				// The port is then corrected, and SetOptions clicks OK a second time.
				Get<TextBox>(dialog, "_tbProxyPort").Text = "3128";
				Get<CheckBox>(dialog, "_cbListenOnPort5335").Checked = false;
			});
			Assert.That(new[] { warned, keptOpen }, Is.EqualTo(new[] { true, true }), "a port past 65535 is refused and the dialog stays");
			Assert.That(AsyncWebRequest.ProxySettings.Server, Is.EqualTo("proxy.example"));
			Assert.That(((WebProxy)AsyncWebRequest.ProxySettings.GetWebProxy()).Address.Port, Is.EqualTo(3128));
			// Unchecking listening is expected to stop the subscription server and clear the
			// field; the saved settings must reflect all three changes.
			Assert.That(Get<object>(_form, "_subscriptionServer"), Is.Null);
			string saved = File.ReadAllText(Path.Combine(AppSettings.APP_DATA_PATH, "settings.xml"));
			Assert.That(saved, Does.Contain("name=\"" + font.Name + "\"").And.Contain("<Server>proxy.example</Server>").And.Contain("<ListenOnPort5335>false</ListenOnPort5335>"));

			SetOptions(dialog => {
				Get<CheckBox>(dialog, "_cbUseProxy").Checked = false;
				Get<CheckBox>(dialog, "_cbListenOnPort5335").Checked = true;
			});
			// Proxy off clears ProxySettings entirely, and listening on again recreates the
			// server.
			Assert.That(AsyncWebRequest.ProxySettings, Is.Null);
			Assert.That(Get<object>(_form, "_subscriptionServer"), Is.Not.Null);
		}

		private RssFeed OpenProtectedFeed(CoreTestServer server, Action<AuthenticationForm> answer) {
			_form.Show();
			Answer(answer);
			Get<TextBox>(_form, "_tbRssUrl").Text = server.BaseUrl + "feed.xml";
			Call("LoadRssFromRssUrlTextBox");
			RssFeed feed = Get<RssFeed>(_form, "_currentFeedNode");
			// Any item ends the wait: the feed's own on success, an error-message item after
			// cancel.
			PumpUntil(() => feed.Contents.Items.Count > 0);
			return feed;
		}

		private static CoreTestServer ProtectedServer() {
			return new CoreTestServer(context => {
				// Only the exact Basic header built from these credentials gets the feed; anything
				// else gets 401 with a Basic challenge.
				if (context.Request.Headers["Authorization"] == "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("reader:secret"))) {
					CoreTestServer.Send(context, "<rss version=\"2.0\"><channel><title>Locked</title><item><title>Inside</title><link>http://feed.example/in</link></item></channel></rss>");
				} else {
					context.Response.StatusCode = 401;
					context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
				}
			});
		}

		[Test]
		public void SignInGivesTheCredentialsAndCancelGivesNone() {
			using (CoreTestServer server = ProtectedServer()) {
				RssFeed feed = OpenProtectedFeed(server, dialog => {
					Get<TextBox>(dialog, "_tbUserName").Text = "reader";
					Get<TextBox>(dialog, "_tbPassword").Text = "secret";
					Get<Button>(dialog, "_btOK").PerformClick();
				});
				Assert.That(((RssItem)feed.Contents.Items[0]).Title, Is.EqualTo("Inside"));
				ListView list = Get<ListView>(_form, "_listView");
				PumpUntil(() => list.Items.Count == 1 && list.Items[0].Text.Contains("Inside"));
			}
			using (CoreTestServer server = ProtectedServer()) {
				RssFeed feed = OpenProtectedFeed(server, dialog => Get<Button>(dialog, "_btCancel").PerformClick());
				Assert.That(((RssItem)feed.Contents.Items[0]).IsErrorMessage, Is.True);
			}
		}

		// Runs the program's message loop until done, or for a second when done is null.
		private void RunUntil(Func<bool> done) {
			// Application.Run makes _form the main form; the tick ends the loop with ExitThread
			// once done holds or the deadline passes.
			DateTime deadline = DateTime.Now.AddSeconds(done == null ? 1 : 20);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				if ((done != null && done()) || DateTime.Now > deadline) {
					timer.Dispose();
					Application.ExitThread();
				}
			};
			timer.Start();
			Application.Run(_form);
			timer.Dispose();
		}

		[Test]
		public void DefaultReaderCheckRegistersAndIsNotAskedAgain() {
			const string key = @"Software\Classes\feed";
			// Skipped when the user already has a feed handler, so the finally below never deletes
			// a real one.
			Assume.That(Registry.CurrentUser.OpenSubKey(key), Is.Null, "this user already has a feed handler");
			try {
				_settings.CheckIfDefaultAggregator = true;
				Answer<SetAsDefaultAggregatorForm>(dialog => Get<Button>(dialog, "_btYes").PerformClick());
				// Yes is expected to write the shell\open\command key naming this executable.
				RunUntil(() => Registry.CurrentUser.OpenSubKey(key + @"\shell\open\command") != null);
				string command = (string)Registry.CurrentUser.OpenSubKey(key + @"\shell\open\command").GetValue("");
				Assert.That(command, Does.Contain(Application.ExecutablePath));
				Assert.That(_settings.CheckIfDefaultAggregator, Is.True);

				_form.Dispose();
				// A new form with the check on again must not ask, since the program is now
				// registered.
				OpenForm();
				_settings.CheckIfDefaultAggregator = true;
				bool asked = false;
				using (Answer<SetAsDefaultAggregatorForm>(dialog => { asked = true; dialog.Close(); }))
					RunUntil(null);
				Assert.That(asked, Is.False);
			} finally {
				Registry.CurrentUser.DeleteSubKeyTree(key, false);
			}
		}

		[Test]
		public void AboutBoxLinksTheAuthorInTheBuildsCopyright() {
			using (AboutBoxForm about = new AboutBoxForm())
				Assert.That(Get<LinkLabel>(about, "_llCopyright").Links[0].LinkData, Is.EqualTo("http://www.author.example/weblog/"));
		}

		[Test, Timeout(60000)]
		public void ExitInTheErrorDialogEndsTheProgramWhileAnotherDialogIsOpen() {
			// The About box opens once the form is shown; inside its modal loop, a thread
			// exception opens the error dialog, whose Exit is expected to close everything.
			Answer<AboutBoxForm>(about => {
				Answer<ExceptionHandlerForm>(error => Get<Button>(error, "_btExitApplication").PerformClick());
				Call("OnThreadException", null, new ThreadExceptionEventArgs(new InvalidOperationException("test")));
			});
			_form.Shown += delegate { Click("miAbout_Click"); };
			RunUntil(() => _form.IsDisposed);
			Assert.That(_form.IsDisposed, Is.True);
		}

		[Test]
		public void LayoutsArrangeListAndPane() {
			ListView list = Get<ListView>(_form, "_listView");
			Panel tree = Get<Panel>(_form, "_leftPanel");
			Splitter vertical = Get<Splitter>(_form, "_verticalSplitter"), horizontal = Get<Splitter>(_form, "_horizontalSplitter");
			Control pane = Get<Control>(_form, "_webBrowser");
			// Each layout is checked by docking and sizes; splitters keep a 4-pixel thickness and
			// the pane a nonzero size.
			Click("miLayoutWidescreen_Click");
			Assert.That(list.Dock, Is.EqualTo(DockStyle.Left));
			Assert.That(new[] { horizontal.Width, pane.Width > 0 ? 1 : 0 }, Is.EqualTo(new[] { 4, 1 }), "the splitter keeps its thickness, the pane its room");
			Click("miLayoutPortrait_Click");
			Assert.That(new[] { tree.Dock, list.Dock }, Is.EqualTo(new[] { DockStyle.Top, DockStyle.Top }));
			Assert.That(new[] { vertical.Height, horizontal.Height, pane.Height > 0 ? 1 : 0 }, Is.EqualTo(new[] { 4, 4, 1 }));
			Click("miLayoutLandscape_Click");
			Assert.That(new[] { tree.Dock, list.Dock }, Is.EqualTo(new[] { DockStyle.Left, DockStyle.Top }));
		}
	}
}
