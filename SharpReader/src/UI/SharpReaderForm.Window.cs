/*
 * Builds, shows and shuts down the main window. The constructor hooks the text boxes to their
 * saved string lists and builds the feed tree from the subscribed feeds. It then starts the page
 * server, registers the form as a message filter and calls the optional start-up hooks of the
 * other parts. Load puts back the saved layout, and ExitApplication saves it with SaveFormState
 * before SaveAll. Tree texts show unread counts and can refresh up the ancestor chain or down the
 * subtree. An unhandled thread exception shows a dialog whose Abort closes any modal dialogs and
 * then exits.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.Subscriptionserver;

namespace SharpReader.UI {
	// The main window's start, tree texts, tray and exit.
	public partial class SharpReaderForm {
		/// <summary>
		/// InitializeComponent must run first because every later step uses the controls it
		/// creates. The partial hooks run last, after the tree and page server exist. A partial
		/// method with no body compiles to nothing, so the call is then skipped.
		/// </summary>
		public SharpReaderForm(AppSettings appSettings) {
			_appSettings = appSettings;
			InitializeComponent();

			SetStringSource(_tbRssUrl, _appSettings.RssUrlStrings);
			SetStringSource(_tbSearch, _appSettings.SearchStrings);
			SetStringSource(_tbFilter, _appSettings.FilterStrings);
			_cbFilterAge.Items.AddRange(FILTER_AGE_NAMES);
			// Setting SelectedIndex to 0 needs at least one item, or ComboBox throws
			// ArgumentOutOfRangeException.
			_cbFilterAge.SelectedIndex = 0;
			_cbFlag.SelectedIndex = 0;

			TreeNode root = SyncNodeToForm(_appSettings.SubscribedFeeds);
			_treeView.Nodes.Add(root);
			root.Expand();

			// The server gets no copy of the page; it calls GetCurrentItemHtml back whenever it
			// needs the current item's HTML.
			_pageServer = new PageServer(new GetCurrentPageDelegate(GetCurrentItemHtml));
			_pageServer.Start();
			// Registered here and removed again in Dispose; the form has to implement
			// IMessageFilter for this call.
			Application.AddMessageFilter(this);
			_systemTrayIcon.Visible = true;

			InitializeFeeds();
			InitializeDialogs();
			HookItemEvents();
		}

		// start-up and clean-up steps of the subscriptions part and the dialogs part, where they have one
		partial void InitializeFeeds();
		partial void InitializeDialogs();
		partial void DisposeFeeds();
		partial void DisposeDialogs();

		protected override void Dispose(bool disposing) {
			// The partial clean-up runs first, then the message filter is removed and the servers
			// stop. Unadvise is called only when a connection point was set.
			if (disposing) {
				DisposeFeeds();
				DisposeDialogs();
				Application.ThreadException -= new ThreadExceptionEventHandler(OnThreadException);
				Application.RemoveMessageFilter(this);
				StopServers();
				if (_connectionPoint != null)
					_connectionPoint.Unadvise(_connectionCookie);
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void SetStringSource(TextBox textBox, System.Collections.Specialized.StringCollection strings) {
			_formManager.SetStringSource(textBox, new DropdownStringSource(strings));
			_formManager.SetEnabled(textBox, true);
		}

		private void RestoreFormState(FormState state) {
			// An empty Size means no layout was ever saved, so the designer's size and start
			// position stay.
			if (state.Size.IsEmpty) return;
			// Without Manual, the default start position would override the Bounds set on the next
			// line.
			StartPosition = FormStartPosition.Manual;
			Bounds = new Rectangle(state.Location, state.Size);
			_leftPanel.Width = state.TreeViewWidth;
			_listView.Height = state.ListViewHeight;
			_chDate.Width = state.DateColWidth;
			_chSubject.Width = state.SubjectColWidth;
			_chAuthor.Width = state.AuthorColWidth;
			_chFlag.Width = state.FlagColWidth;
			// The chained assignment keeps each menu check mark equal to its panel's visibility.
			_gbFeedProperties.Visible = _miFeedProperties2.Checked = state.ShowFeedProps;
			_gbFilter.Visible = _miFilter.Checked = state.ShowFilter;
		}

		private void SaveFormState() {
			FormState state = _appSettings.Form;
			// When the window is minimized or maximized, RestoreBounds gives its normal-state
			// rectangle. This keeps a minimized window from being saved at its minimized size and
			// position.
			Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			state.Size = bounds.Size;
			state.Location = bounds.Location;
			state.TreeViewWidth = _leftPanel.Width;
			state.ListViewHeight = _listView.Height;
			state.DateColWidth = _chDate.Width;
			state.SubjectColWidth = _chSubject.Width;
			state.AuthorColWidth = _chAuthor.Width;
			state.FlagColWidth = _chFlag.Width;
			state.ShowFeedProps = _gbFeedProperties.Visible;
			state.ShowFilter = _gbFilter.Visible;
			// Writing the state back stores the changes whether FormState is a class or a struct.
			_appSettings.Form = state;
		}

		private void SharpReaderForm_Load(object sender, EventArgs e) {
			// here, after the form has scaled its designed sizes to the font
			RestoreFormState(_appSettings.Form);
			HookDWebBrowserEvents();
			// Nodes[0] always exists because the constructor added the root node.
			_treeView.SelectedNode = _treeView.Nodes[0];
		}

		private void SharpReaderForm_Activated(object sender, EventArgs e) {
			_formIsActive = true;
		}

		private void SharpReaderForm_Deactivate(object sender, EventArgs e) {
			_formIsActive = false;
		}

		/// <summary>
		/// Builds the tree nodes of a feed or category and its subtree; node and feed point at
		/// each other through their Tags.
		/// </summary>
		private TreeNode SyncNodeToForm(RssFeedNode feedNode) {
			TreeNode treeNode = new TreeNode();
			treeNode.Tag = feedNode;
			feedNode.Tag = treeNode;
			RssFeedsCategory category = feedNode as RssFeedsCategory;
			// Categories and feeds get different images, and the same image is used whether or not
			// the node is selected.
			treeNode.ImageIndex = treeNode.SelectedImageIndex = category != null ? 2 : 5;
			if (category != null) {
				foreach (RssFeedNode child in category.Feeds)
					treeNode.Nodes.Add(SyncNodeToForm(child));
			}
			// Only this node is refreshed here, because each child already set its own text in its
			// own recursive call.
			UpdateTreeNodeText(treeNode, false, false);
			return treeNode;
		}

		/// <summary>
		/// Shows the node's name and its number of unread items, after recounting them; with
		/// updateParents its ancestors, with updateChildren its whole subtree too.
		/// </summary>
		public void UpdateTreeNodeText(TreeNode treeNode, bool updateParents, bool updateChildren) {
			RssFeedNode feedNode = (RssFeedNode)treeNode.Tag;
			// The cached counts are cleared before reading, so GetNumberOfUnreadItems recounts.
			// The flags let the invalidation reach ancestors or descendants as well.
			feedNode.InvalidateItemCounts(updateParents, updateChildren);
			int unread = feedNode.GetNumberOfUnreadItems();
			string text = unread > 0 ? feedNode.Name + " (" + unread + ")" : feedNode.Name;
			if (treeNode.Text != text)
				treeNode.Text = text;
			if (updateChildren) {
				foreach (TreeNode child in treeNode.Nodes)
					UpdateTreeNodeText(child, false, true);
			}
			if (updateParents && treeNode.Parent != null)
				UpdateTreeNodeText(treeNode.Parent, true, false);
		}

		internal void OnThreadException(object sender, ThreadExceptionEventArgs e) {
			using (ExceptionHandlerForm form = new ExceptionHandlerForm(e.Exception)) {
				if (form.ShowDialog(this) == DialogResult.Abort)
					ExitAfterDialogs();
			}
		}

		// The window ignores Close() while a modal dialog runs: close the dialogs, and exit once
		// their loops have returned.
		private void ExitAfterDialogs() {
			// The modal forms are first copied to a list, because closing them during the loop
			// over Application.OpenForms would change that collection.
			ArrayList dialogs = new ArrayList();
			foreach (Form open in Application.OpenForms)
				if (open != this && open.Modal) dialogs.Add(open);
			foreach (Form dialog in dialogs)
				dialog.Close();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			// The timer ticks on the UI thread every 50 ms. It waits until no listed dialog is
			// still modal, then disposes itself so it never fires again, and exits.
			timer.Tick += delegate {
				foreach (Form dialog in dialogs)
					if (dialog.Modal) return;
				timer.Dispose();
				ExitApplication();
			};
			timer.Start();
		}

		private void ShowForm() {
			Show();
			// A window restored from the tray may still be minimized, so Show alone would leave it
			// on the taskbar.
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
		}

		private void systemTrayIcon_DoubleClick(object sender, EventArgs e) {
			ShowForm();
		}

		private void miOpenSharpReader_Click(object sender, EventArgs e) {
			ShowForm();
		}

		private void miExit_Click(object sender, EventArgs e) {
			ExitApplication();
		}

		/// <summary>
		/// Ends the program: stops the servers, keeps the window's layout and saves everything.
		/// </summary>
		private void ExitApplication() {
			// The flag is set before Close() so it is already set while the window is closing.
			_forceShutdown = true;
			_tmrAutoSave.Stop();
			StopServers();
			SaveFormState();
			_appSettings.SaveAll();
			// The icon is hidden so it does not stay in the notification area after the process
			// ends.
			_systemTrayIcon.Visible = false;
			Close();
		}

		private void StopServers() {
			_pageServer.Stop();
			// The subscription server may be null, while the page server is always created in the
			// constructor.
			if (_subscriptionServer != null)
				_subscriptionServer.Stop();
		}
	}
}
