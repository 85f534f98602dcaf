/*
 * Handles the item list and its commands: selection, read marking, bulk actions, link copying,
 * sorting, moving to the next unread item, and the filter and search boxes. CreateListViewItem
 * builds each row with its RssItem, or another ILinkable, in Tag, and every handler reads that Tag
 * back, skipping rows that hold no RssItem. A change to one item is followed by NeedsContentSave
 * on its feed and an update of that feed's tree node text. Changes to the whole list go through
 * RefreshFeedNode, which rebuilds the rows from the current node.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using SharpReader.Model;
using SharpReader.Plugin;
using SharpReader.Settings;
using SharpReader.Util;

namespace SharpReader.UI {
	// Reading items: the item list, the browser pane, keys, filter and search.
	public partial class SharpReaderForm {
		// The code names no link-cosmos or search service: placeholder hosts.
		private const string LINK_COSMOS_URL = "http://www.feedreader.example/cosmos?url=";
		private const string SEARCH_URL = "http://search.feedreader.example/?q=";

		/// <summary>
		/// A selection change debounces the page display: the page timer restarts so it fires one
		/// interval after the last change. The mark-read timer is stopped because its tick marks
		/// whichever row is focused at that moment, which would be the new one.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, EventArgs e) {
			// Start() does not restart a running timer, so stop it first
			_tmrMarkItemRead.Stop();
			_tmrShowPage.Stop();
			_tmrShowPage.Start();
		}

		/// <summary>
		/// Marks only an RssItem that still holds focus and is unread or updated; link rows and a
		/// lost focus are ignored.
		/// </summary>
		private void tmrMarkItemRead_Tick(object sender, EventArgs e) {
			_tmrMarkItemRead.Stop();
			ListViewItem lvItem = _listView.FocusedItem;
			if(lvItem == null || !lvItem.Focused) return;
			RssItem rssItem = lvItem.Tag as RssItem;
			if(rssItem != null && rssItem.IsUnreadOrUpdated)
				MarkItems(new ListViewItem[] { lvItem }, true);
		}

		/// <summary>
		/// Marks the RssItems of the given rows read or unread, and updates their rows and feed nodes
		/// </summary>
		private void MarkItems(IEnumerable lvItems, bool read) {
			// Used as a set of feeds (values stay null), so each feed is saved and its tree node
			// refreshed once. For example, five rows from two feeds cause two tree updates.
			Hashtable feeds = new Hashtable();
			foreach(ListViewItem lvItem in lvItems) {
				RssItem rssItem = lvItem.Tag as RssItem;
				if(rssItem == null) continue;
				rssItem.IsRead = read;
				rssItem.IsUpdated = false;
				// Only the plain unread/read images 3 and 4 are swapped. Locked or blogsphere rows
				// keep their image, and unlocking a locked row recomputes 3 or 4 from the read
				// state.
				if(lvItem.ImageIndex == 3 || lvItem.ImageIndex == 4)
					lvItem.ImageIndex = read ? 4 : 3;
				// Read rows get DefaultFont and never UpdatedFont, because IsUpdated was just
				// cleared.
				setListviewItemFont(lvItem, read ? _appSettings.DefaultFont : _appSettings.UnreadFont);
				feeds[rssItem.GetFeed()] = null;
			}
			foreach(RssFeed feed in feeds.Keys) {
				feed.NeedsContentSave();
				TreeNode t = feed.Tag as TreeNode;
				if(t != null)
					UpdateTreeNodeText(t, true, false);
			}
		}

		/// <summary>
		/// Builds a row with five cells: title, date, author, subject and an empty flag cell that
		/// showFlag fills. A negative imageIndex picks 3 (unread or updated) or 4 (read).
		/// parentItems is passed only to hasChildren.
		/// </summary>
		private ListViewItem CreateListViewItem(RssItem rssItem, bool isCategory, int imageIndex, IList parentItems) {
			ListViewItem lvItem = new ListViewItem(rssItem.TextOnlyTitle);
			// Turned off so the flag cell can keep its own colours; for that reason fonts have to
			// be set on every sub-item.
			lvItem.UseItemStyleForSubItems = false;
			lvItem.Tag = rssItem;
			// An unset PubDate (DateTime.MinValue) shows as an empty cell; otherwise the "g"
			// pattern gives the short date and time of the current culture.
			lvItem.SubItems.Add(rssItem.PubDate == DateTime.MinValue ? "" : rssItem.PubDate.ToString("g"));
			// rows of a category (or of responses) come from several feeds: show the feed with the author
			string author = rssItem.Author;
			if(isCategory) {
				string feedName = rssItem.GetFeed().Name;
				// Author "X" of feed "Daily" becomes "X (Daily)", and an empty author shows just
				// "Daily".
				author = author.Length > 0 ? author + " (" + feedName + ")" : feedName;
			}
			lvItem.SubItems.Add(author);
			// Subject must hold only strings, since ToArray with typeof(string) throws on any
			// other element.
			lvItem.SubItems.Add(string.Join(", ", (string[])rssItem.Subject.ToArray(typeof(string))));
			lvItem.SubItems.Add("");
			showFlag(lvItem, rssItem);

			// The image is set before UpdateLockIcon, which swaps 3 or 4 for 8 on locked items.
			lvItem.ImageIndex = imageIndex >= 0 ? imageIndex : (rssItem.IsRead && !rssItem.IsUpdated ? 4 : 3);
			UpdateLockIcon(lvItem);
			// State image 0 marks a row that has child rows, and -1 shows none; DeleteSelectedItem
			// clears it when a parent's last child goes.
			lvItem.StateImageIndex = hasChildren(rssItem, parentItems) ? 0 : -1;

			// Unread gives UnreadFont, read but updated gives UpdatedFont, and read gives
			// DefaultFont.
			if(rssItem.IsRead)
				setListviewItemFont(lvItem, rssItem.IsUpdated ? _appSettings.UpdatedFont : _appSettings.DefaultFont);
			else
				setListviewItemFont(lvItem, _appSettings.UnreadFont);
			return lvItem;
		}

		/// <summary>
		/// Each sub-item gets the font separately, because the row's style no longer applies to its
		/// sub-items.
		/// </summary>
		private void setListviewItemFont(ListViewItem lvItem, Font font) {
			lvItem.Font = font;
			foreach(ListViewItem.ListViewSubItem subItem in lvItem.SubItems)
				subItem.Font = font;
		}

		/// <summary>
		/// Opens the link of the activated row, either externally or in the pane, depending on
		/// OpenLinksInExternalBrowser; rows without a link do nothing.
		/// </summary>
		private void listView_ItemActivate(object sender, EventArgs e) {
			ListViewItem lvItem = _listView.FocusedItem;
			if(lvItem == null) return;
			ILinkable linkable = lvItem.Tag as ILinkable;
			if(linkable == null || linkable.Link == null || linkable.Link.Length == 0) return;
			// the click's selection change must not show the item over its link
			_tmrShowPage.Stop();
			if(_appSettings.OpenLinksInExternalBrowser)
				OpenUrlInSeparateWindow(linkable.Link);
			else
				OpenUrlInMiniBrowser(linkable.Link);
		}

		/// <summary>
		/// True when the http handler registered in the registry is Internet Explorer
		/// </summary>
		private bool internetExplorerIsDefaultBrowser() {
			// Reads the default value of HKEY_CLASSES_ROOT\http\shell\open\command. A missing key
			// or value gives false, and the match is a lowercase search for "iexplore.exe"
			// anywhere in the command line.
			using(RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command")) {
				string command = key == null ? null : key.GetValue("") as string;
				return command != null && command.ToLower().IndexOf("iexplore.exe") >= 0;
			}
		}

		/// <summary>
		/// Sets Internet Explorer's zone protection of the local page before it is shown;
		/// the browser stand-in has no zones, so there is nothing to set.
		/// </summary>
		private void protectLocalhost(bool protect) {
		}

		private void miMarkRead_Click(object sender, EventArgs e) {
			MarkItems(_listView.SelectedItems, true);
		}

		private void miMarkUnread_Click(object sender, EventArgs e) {
			MarkItems(_listView.SelectedItems, false);
		}

		private void miMarkAllItemsRead_Click(object sender, EventArgs e) {
			MarkAllItems(true);
		}

		private void miMarkAllItemsUnread_Click(object sender, EventArgs e) {
			MarkAllItems(false);
		}

		/// <summary>
		/// Only items whose state really changes are touched and their feeds saved. The node may be
		/// a category, so each item's own feed is used.
		/// </summary>
		private void MarkAllItems(bool read) {
			if(_currentFeedNode == null) return;
			foreach(RssItem rssItem in _currentFeedNode.GetItems()) {
				if(rssItem.IsRead != read || rssItem.IsUpdated) {
					rssItem.IsRead = read;
					rssItem.IsUpdated = false;
					rssItem.GetFeed().NeedsContentSave();
				}
			}
			// Rebuilds the list, so with a filter active, rows that no longer match disappear.
			RefreshFeedNode();
		}

		/// <summary>
		/// Shows the changed items of the current node in the tree and in the list
		/// </summary>
		private void RefreshFeedNode() {
			// Callers must have checked that _currentFeedNode is not null. A feed opened by
			// address has no tree node, so only the list is refreshed.
			TreeNode t = _currentFeedNode.Tag as TreeNode;
			if(t != null)
				UpdateTreeNodeText(t, true, true);
			RefreshListView(_currentFeedNode, false);
		}

		private void miDeleteAllItems_Click(object sender, EventArgs e) {
			if(_currentFeedNode == null) return;
			// as when several items are deleted, locked items stay
			foreach(RssItem rssItem in _currentFeedNode.GetItems()) {
				// Items that are already deleted are skipped, so their feeds are not marked for
				// saving again.
				if(!rssItem.IsLocked && !rssItem.IsDeleted) {
					rssItem.IsDeleted = true;
					rssItem.GetFeed().NeedsContentSave();
				}
			}
			RefreshFeedNode();
		}

		private void miSelectAll_Click(object sender, EventArgs e) {
			// The finally block makes sure EndUpdate runs even if selecting throws, so the list
			// never stays frozen.
			_listView.BeginUpdate();
			try {
				foreach(ListViewItem lvItem in _listView.Items)
					lvItem.Selected = true;
			} finally {
				_listView.EndUpdate();
			}
		}

		private void miCopyLinkToClipboard_Click(object sender, EventArgs e) {
			// Joins the links of all selected rows with CRLF, skipping rows without a link. With
			// none found, the clipboard is left untouched. The true argument keeps the text on the
			// clipboard after the program exits.
			string links = "";
			foreach(ListViewItem lvItem in _listView.SelectedItems) {
				ILinkable linkable = lvItem.Tag as ILinkable;
				if(linkable != null && linkable.Link != null && linkable.Link.Length > 0)
					links += (links.Length > 0 ? "\r\n" : "") + linkable.Link;
			}
			if(links.Length > 0)
				Clipboard.SetDataObject(links, true);
		}

		private void miSendAsEmail_Click(object sender, EventArgs e) {
			RssItem rssItem = getFirstSelectedRssItem();
			if(rssItem == null) return;
			// Title and link are percent-escaped so that spaces, '&' and '?' cannot break the
			// mailto query.
			ShellOpener.Open("mailto:?subject=" + Uri.EscapeDataString(rssItem.TextOnlyTitle) +
				"&body=" + Uri.EscapeDataString(rssItem.Link));
		}

		/// <summary>
		/// Opens only the first selected row that has a link, then stops.
		/// </summary>
		private void miItemLinkCosmos_Click(object sender, EventArgs e) {
			foreach(ListViewItem lvItem in _listView.SelectedItems) {
				ILinkable linkable = lvItem.Tag as ILinkable;
				if(linkable != null && linkable.Link != null && linkable.Link.Length > 0) {
					OpenUrlInSeparateWindow(LINK_COSMOS_URL + Uri.EscapeDataString(linkable.Link));
					return;
				}
			}
		}

		/// <summary>
		/// Uses the feed's web page address rather than the feed address. Categories, whose Tag is
		/// not an RssFeed, and feeds without a page do nothing.
		/// </summary>
		private void miFeedLinkCosmos_Click(object sender, EventArgs e) {
			if(_treeView.SelectedNode == null) return;
			RssFeed rssFeed = _treeView.SelectedNode.Tag as RssFeed;
			if(rssFeed == null) return;
			string webPageUrl = rssFeed.Contents.WebPageUrl;
			if(webPageUrl != null && webPageUrl.Length > 0)
				OpenUrlInSeparateWindow(LINK_COSMOS_URL + Uri.EscapeDataString(webPageUrl));
		}

		/// <summary>
		/// Enables menu entries for the current selection each time the menu opens. hasLink only
		/// checks that a Tag is ILinkable, even if its link is empty.
		/// </summary>
		private void listViewPopupMenu_Popup(object sender, EventArgs e) {
			RssItem rssItem = getFirstSelectedRssItem();
			bool hasLink = false;
			foreach(ListViewItem lvItem in _listView.SelectedItems)
				hasLink |= lvItem.Tag is ILinkable;

			_miMarkRead.Enabled = _miMarkUnread.Enabled = _miLockItem.Enabled = _miFlag.Enabled =
				_miDeleteItem.Enabled = _miSendAsEmail.Enabled = rssItem != null;
			_miLockItem.Checked = rssItem != null && rssItem.IsLocked;
			_miOpenInSeparateWindow.Enabled = _miCopyLinkToClipboard.Enabled = _miItemLinkCosmos.Enabled = hasLink;
			_miMarkAllRead.Enabled = _miMarkAllUnread.Enabled = _miDeleteAll.Enabled = _currentFeedNode != null;
			_miSelectAll.Enabled = _listView.Items.Count > 0;
			_miRemoveSortOrder.Enabled = _listViewItemSorter != null;

			// The plugin entries are rebuilt on every popup, so Blog This is enabled only with an
			// item selected and at least one plugin loaded.
			FillPluginsMenu(_miBlogThis);
			_miBlogThis.Enabled = rssItem != null && _miBlogThis.MenuItems.Count > 0;
		}

		/// <summary>
		/// Each call adds another handler, so this must run only once.
		/// </summary>
		private void HookItemEvents() {
			_listViewPopupMenu.Collapse += new EventHandler(listViewPopupMenu_Collapse);
		}

		/// <summary>
		/// A disabled entry would also block its shortcut: enable the entries again when the menu closes
		/// </summary>
		private void listViewPopupMenu_Collapse(object sender, EventArgs e) {
			foreach(MenuItem mi in _listViewPopupMenu.MenuItems)
				mi.Enabled = true;
		}

		/// <summary>
		/// Clears and refills the menu each time. Copying the loop variable into p gives each
		/// anonymous handler its own plugin. The handler looks up the selected item when clicked,
		/// not when the menu is filled.
		/// </summary>
		private void FillPluginsMenu(Menu menu) {
			menu.MenuItems.Clear();
			foreach(SharpReaderPlugin plugin in PluginManager.GetPlugins()) {
				SharpReaderPlugin p = plugin;
				menu.MenuItems.Add(p.DisplayName, delegate {
					RssItem rssItem = getFirstSelectedRssItem();
					if(rssItem != null)
						p.ExecutePlugin(rssItem);
				});
			}
		}

		/// <summary>
		/// Shows the plugin menu under the bottom-left corner of the focused row, and only when an
		/// RssItem is selected and at least one plugin exists.
		/// </summary>
		private void ShowPluginsPopupMenu() {
			ListViewItem lvItem = _listView.FocusedItem;
			if(lvItem == null || getFirstSelectedRssItem() == null) return;
			FillPluginsMenu(_pluginsPopupMenu);
			if(_pluginsPopupMenu.MenuItems.Count == 0) return;
			_pluginsPopupMenu.Show(_listView, new Point(lvItem.Bounds.Left, lvItem.Bounds.Bottom));
		}

		/// <summary>
		/// Clicking the sorted column again flips its direction; another column starts a new
		/// ascending sort. Clicking Date twice, for example, sorts newest first. The true argument
		/// keeps the focused row even if the filter would drop it.
		/// </summary>
		private void listView_ColumnClick(object sender, ColumnClickEventArgs e) {
			if(_currentFeedNode == null) return;
			// the indented response rows can't be sorted with their parents
			CollapseListViewLevel(0);
			ListViewItemComparer sorter = _listViewItemSorter as ListViewItemComparer;
			if(sorter != null && sorter.Column == e.Column)
				sorter.Ascending = !sorter.Ascending;
			else
				_listViewItemSorter = new ListViewItemComparer(e.Column);
			// Sorting happens inside RefreshListView, which attaches the sorter only while it
			// sorts.
			RefreshListView(_currentFeedNode, true);
		}

		/// <summary>
		/// With no sorter, the refresh restores the order GetItems returns.
		/// </summary>
		private void miRemoveSortOrder_Click(object sender, EventArgs e) {
			_listViewItemSorter = null;
			if(_currentFeedNode != null)
				RefreshListView(_currentFeedNode, true);
		}

		private void listView_SizeChanged(object sender, EventArgs e) {
			// the title column takes the width the other columns leave
			int width = _listView.ClientSize.Width - _chDate.Width - _chAuthor.Width - _chSubject.Width - _chFlag.Width;
			// With a client width of 800 and the other columns at 100, 150, 120 and 40, the title
			// gets 390. It never shrinks below 20.
			_chTitle.Width = Math.Max(width, 20);
		}

		private void webBrowser_StatusTextChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e) {
			_statusBarPanel1.Text = e.text;
		}

		private void webBrowser_WindowClosing(object sender, AxSHDocVw.DWebBrowserEvents2_WindowClosingEvent e) {
			// a page's script must not close the pane
			e.cancel = true;
		}

		/// <summary>
		/// The progress-bar timer restarts on each DocumentComplete, so the bar hides one interval
		/// after the last one.
		/// </summary>
		private void webBrowser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e) {
			hilightSearchWords();
			_tmrRemoveBrowserProgressBar.Stop();
			_tmrRemoveBrowserProgressBar.Start();
		}

		private void tmrRemoveBrowserProgressBar_Tick(object sender, EventArgs e) {
			_tmrRemoveBrowserProgressBar.Stop();
			_browserProgress.Visible = false;
		}

		/// <summary>
		/// Focuses the next (or previous) unread item; when the list has none left, moves on to
		/// the next (or previous) feed in the tree that has unread items
		/// </summary>
		private void GotoUnreadItem(bool forward) {
			// Searches the list from the focused row onwards (or backwards). With no focused row,
			// forward starts at row 0 and backward at the last row. Failing that, it walks the
			// tree in display order to the next feed with unread items. Selecting a node runs
			// treeView_AfterSelect, which rebuilds the list before FocusUnreadItem searches it.
			int step = forward ? 1 : -1;
			int start = _listView.FocusedItem != null ? _listView.FocusedItem.Index : (forward ? -1 : _listView.Items.Count);
			if(FocusUnreadItem(start + step, step)) return;

			// Only the subtree of the first root node is walked.
			if(_treeView.Nodes.Count == 0) return;
			ArrayList nodes = new ArrayList();
			AddNodes(_treeView.Nodes[0], nodes);
			int index = _treeView.SelectedNode != null ? nodes.IndexOf(_treeView.SelectedNode) : -1;
			// With nothing selected, a backward walk starts after the last node, so it reaches the
			// last node first.
			if(index < 0 && !forward) index = nodes.Count;
			for(int i = index + step; i >= 0 && i < nodes.Count; i += step) {
				TreeNode node = (TreeNode)nodes[i];
				RssFeed feed = node.Tag as RssFeed;
				if(feed != null && feed.GetNumberOfUnreadItems() > 0) {
					// A feed can report unread items that the filter hides; then FocusUnreadItem
					// fails and the walk continues to the next feed.
					_treeView.SelectedNode = node;
					node.EnsureVisible();
					if(FocusUnreadItem(forward ? 0 : _listView.Items.Count - 1, step)) {
						_listView.Focus();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Depth-first pre-order, which matches the order the tree shows its nodes.
		/// </summary>
		private static void AddNodes(TreeNode node, IList nodes) {
			nodes.Add(node);
			foreach(TreeNode child in node.Nodes)
				AddNodes(child, nodes);
		}

		/// <summary>
		/// Clears the old selection first so only the found row is selected; selecting it also
		/// fires SelectedIndexChanged and restarts the page timer. Returns false when no unread or
		/// updated row lies in that direction.
		/// </summary>
		private bool FocusUnreadItem(int start, int step) {
			for(int i = start; i >= 0 && i < _listView.Items.Count; i += step) {
				RssItem rssItem = _listView.Items[i].Tag as RssItem;
				if(rssItem != null && rssItem.IsUnreadOrUpdated) {
					ListViewItem lvItem = _listView.Items[i];
					_listView.SelectedItems.Clear();
					lvItem.Focused = true;
					lvItem.Selected = true;
					lvItem.EnsureVisible();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Enter applies the filter, and Handled stops the key from going any further.
		/// </summary>
		private void filter_KeyDown(object sender, KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter) {
				btApplyFilter_Click(sender, EventArgs.Empty);
				e.Handled = true;
			}
		}

		private void textBox_Enter(object sender, EventArgs e) {
			((TextBox)sender).SelectAll();
		}

		private void tbSearch_KeyDown(object sender, KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter) {
				// Blank input does nothing. The trimmed text is added to the box's autocomplete
				// history before the search opens in the pane.
				string text = _tbSearch.Text.Trim();
				if(text.Length == 0) return;
				((DropdownStringSource)_formManager.GetStringSource(_tbSearch)).AddString(text);
				OpenUrlInMiniBrowser(SEARCH_URL + Uri.EscapeDataString(text));
				e.Handled = true;
			}
		}

		private void tbSearch_KeyPress(object sender, KeyPressEventArgs e) {
			// Enter is handled in KeyDown; don't let the text box beep
			if(e.KeyChar == '\r')
				e.Handled = true;
		}

		/// <summary>
		/// Orders the rows by the clicked column: dates and flags by value, the rest by text
		/// </summary>
		private class ListViewItemComparer : IComparer {
			public readonly int Column;
			public bool Ascending = true;

			public ListViewItemComparer(int column) {
				Column = column;
			}

			/// <summary>
			/// Rows whose Tag is not an RssItem, such as link rows, fall back to text comparison
			/// even on the date and flag columns. A row lacking the column sorts before one that
			/// has it.
			/// </summary>
			public int Compare(object x, object y) {
				ListViewItem a = (ListViewItem)x;
				ListViewItem b = (ListViewItem)y;
				RssItem itemA = a.Tag as RssItem;
				RssItem itemB = b.Tag as RssItem;
				int result;
				// Dates and flags compare by value, so ascending puts the oldest item, and
				// unflagged items (-1), first.
				if(itemA != null && itemB != null && Column == 1)
					result = itemA.PubDate.CompareTo(itemB.PubDate);
				else if(itemA != null && itemB != null && Column == 4)
					result = itemA.Flag.CompareTo(itemB.Flag);
				else if(a.SubItems.Count > Column && b.SubItems.Count > Column)
					result = string.Compare(a.SubItems[Column].Text, b.SubItems[Column].Text, true);
				else
					result = a.SubItems.Count.CompareTo(b.SubItems.Count);
				// Descending is the negated ascending result.
				return Ascending ? result : -result;
			}
		}
	}
}
