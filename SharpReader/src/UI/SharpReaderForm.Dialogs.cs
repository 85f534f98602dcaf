using System;
using System.Windows.Forms;
using Microsoft.Win32;
using SharpReader.Model;

namespace SharpReader.UI {
	// Options, About, sign-in, default-reader check, layouts and help.
	public partial class SharpReaderForm {
		private const string FEED_PROTOCOL_KEY = @"Software\Classes\feed";
		private const string FEED_COMMAND_KEY = FEED_PROTOCOL_KEY + @"\shell\open\command";
		private const string HELP_URL = "http://www.author.example/sharpreader/";

		partial void InitializeDialogs() {
			RssFeed.AuthenticationRequiredCallback += RssFeed_AuthenticationRequired;
			Shown += delegate { BeginInvoke(new MethodInvoker(CheckDefaultAggregator)); };
		}

		partial void DisposeDialogs() {
			RssFeed.AuthenticationRequiredCallback -= RssFeed_AuthenticationRequired;
		}

		private void miOptions_Click(object sender, EventArgs e) {
			using (SettingsForm settingsForm = new SettingsForm(this, _appSettings)) {
				if (settingsForm.ShowDialog(this) == DialogResult.OK) {
					// proxy and connection count reach AsyncWebRequest through the settings' setters
					if (_currentFeedNode != null)
						RefreshListView(_currentFeedNode, true);
					if (_appSettings.ListenOnPort5335)
						StartSubscriptionServer();
					else
						StopSubscriptionServer();
					if (_appSettings.SubscribedFeeds.Tag != null)
						UpdateTreeNodeText((TreeNode)_appSettings.SubscribedFeeds.Tag, false, false);
					_appSettings.SaveAll();
				}
			}
			// the dialog set the grid defaults to the root's; put back those of the selected node
			UpdateNodePropertiesGrid();
		}

		private void miAbout_Click(object sender, EventArgs e) {
			using (AboutBoxForm aboutBox = new AboutBoxForm())
				aboutBox.ShowDialog(this);
		}

		// Raised on a worker thread: asks on the UI thread, no credentials when cancelled.
		private void RssFeed_AuthenticationRequired(string url, out string userName, out string password) {
			string[] answer = (string[])Invoke(new AuthenticationDelegate(AskForCredentials), new object[] { url });
			userName = answer == null ? null : answer[0];
			password = answer == null ? null : answer[1];
		}

		private string[] AskForCredentials(string url) {
			using (AuthenticationForm authForm = new AuthenticationForm()) {
				authForm.Text = "Connect to " + new Uri(url).Host;
				if (authForm.ShowDialog(this) != DialogResult.OK)
					return null;
				return new string[] { authForm.UserName, authForm.Password == null ? "" : authForm.Password };
			}
		}

		private static string FeedOpenCommand {
			get { return "\"" + Application.ExecutablePath + "\" \"%1\""; }
		}

		private static bool IsDefaultAggregator() {
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FEED_COMMAND_KEY))
				return key != null && FeedOpenCommand.Equals(key.GetValue(""));
		}

		private static void SetAsDefaultAggregator() {
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FEED_PROTOCOL_KEY)) {
				key.SetValue("", "URL:feed Protocol");
				key.SetValue("URL Protocol", "");
			}
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FEED_COMMAND_KEY))
				key.SetValue("", FeedOpenCommand);
		}

		// Asks once the program's message loop runs (Application.Run), not whenever a window is shown.
		private void CheckDefaultAggregator() {
			if (!Application.MessageLoop || !_appSettings.CheckIfDefaultAggregator || IsDefaultAggregator())
				return;
			using (SetAsDefaultAggregatorForm form = new SetAsDefaultAggregatorForm()) {
				if (form.ShowDialog(this) == DialogResult.Yes)
					SetAsDefaultAggregator();
				_appSettings.CheckIfDefaultAggregator = form.CheckIfDefaultAggregator;
			}
			_appSettings.SaveSettings();
		}

		// Tree left, list above the pane (the designer's layout).
		private void miLayoutLandscape_Click(object sender, EventArgs e) {
			SetLayout(DockStyle.Left, DockStyle.Top);
		}

		// Tree, list and pane stacked from top to bottom.
		private void miLayoutPortrait_Click(object sender, EventArgs e) {
			SetLayout(DockStyle.Top, DockStyle.Top);
		}

		// Tree, list and pane side by side.
		private void miLayoutWidescreen_Click(object sender, EventArgs e) {
			SetLayout(DockStyle.Left, DockStyle.Left);
		}

		private void SetLayout(DockStyle treeDock, DockStyle listDock) {
			SuspendLayout();
			DockWithSplitter(_leftPanel, _verticalSplitter, treeDock, treeDock == DockStyle.Top ? 4 : 3);
			DockWithSplitter(_listView, _horizontalSplitter, listDock, listDock == treeDock ? 3 : 2);
			ResumeLayout();
		}

		// A control that changes sides gets the given share of the window; the pane fills the rest.
		private void DockWithSplitter(Control control, Splitter splitter, DockStyle dock, int share) {
			if (control.Dock == dock)
				return;
			int thickness = Math.Min(splitter.Width, splitter.Height);
			control.Dock = dock;
			splitter.Dock = dock;
			if (dock == DockStyle.Left) {
				control.Width = ClientSize.Width / share;
				splitter.Width = thickness;
				splitter.Cursor = Cursors.VSplit;
			} else {
				control.Height = ClientSize.Height / share;
				splitter.Height = thickness;
				splitter.Cursor = Cursors.HSplit;
			}
		}

		private void miIntroduction_Click(object sender, EventArgs e) {
			OpenUrlInMiniBrowser(HELP_URL + "introduction.html");
		}

		private void miFAQ_Click(object sender, EventArgs e) {
			OpenUrlInMiniBrowser(HELP_URL + "faq.html");
		}

		private void miSharpReaderFeed_Click(object sender, EventArgs e) {
			_tbRssUrl.Text = HELP_URL + "rss.xml";
			LoadRssFromRssUrlTextBox();
		}
	}
}
