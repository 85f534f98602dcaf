using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.Subscriptionserver;
using SharpReader.Util;

namespace SharpReader.UI {
	// Subscriptions: subscribe, refresh, organise the tree, follow refreshes, autosave.
	public partial class SharpReaderForm {
		// tree nodes whose texts wait for _tmrUpdateTreenodeText
		private readonly ArrayList _treeNodesToUpdate = new ArrayList();
		// feeds queued for refresh and not yet complete
		private readonly Hashtable _refreshingFeeds = new Hashtable();
		// the node a drag hovers over, highlighted and opened by _tmrExpandTreeNode
		private TreeNode _dropTargetNode;
		private Color _dropTargetBackColor, _dropTargetForeColor;
		// the tree is built and opened before FormState.TreeState is applied
		private bool _treeStateRestored;

		partial void InitializeFeeds() {
			RssFeed.NodeRefreshQueued += new NodeActionDelegate(RssFeed_NodeRefreshQueued);
			RssFeed.NodeRefreshBegin += new NodeActionDelegate(RssFeed_NodeRefreshBegin);
			RssFeed.NodeRefreshComplete += new NodeRefreshCompleteDelegate(RssFeed_NodeRefreshComplete);
			RssFeed.NodeRefreshException += new NodeRefreshExceptionDelegate(RssFeed_NodeRefreshException);
			// the tree menu's shortcuts follow the selected node, not only the menu's popup
			_treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelectMenuState);
			RestoreTreeState();
			if(_appSettings.ListenOnPort5335)
				StartSubscriptionServer();
		}

		partial void DisposeFeeds() {
			RssFeed.NodeRefreshQueued -= new NodeActionDelegate(RssFeed_NodeRefreshQueued);
			RssFeed.NodeRefreshBegin -= new NodeActionDelegate(RssFeed_NodeRefreshBegin);
			RssFeed.NodeRefreshComplete -= new NodeRefreshCompleteDelegate(RssFeed_NodeRefreshComplete);
			RssFeed.NodeRefreshException -= new NodeRefreshExceptionDelegate(RssFeed_NodeRefreshException);
		}

		//
		// Subscription server (port 5335)
		//
		private void StartSubscriptionServer() {
			if(_subscriptionServer != null) return;
			_subscriptionServer = new SubscriptionServer(new NewSubscriptionDelegate(SubscriptionServer_NewSubscription));
			_subscriptionServer.Start();
		}

		private void StopSubscriptionServer() {
			if(_subscriptionServer == null) return;
			_subscriptionServer.Stop();
			_subscriptionServer = null;
		}

		// called on the server's thread
		private void SubscriptionServer_NewSubscription(string url) {
			InvokeOnUiThread(new NewSubscriptionDelegate(SubscribeFromServer), url);
		}

		private void SubscribeFromServer(string url) {
			url = url.Trim();
			if(url.Length == 0) return;
			CreateNewFeedAtNode(FixUrl(url), _treeView.Nodes[0]);
			ShowForm();
		}

		//
		// Subscribe
		//
		/// <summary>
		/// Subscribes to the url in the category of node (the node itself, or the category it is
		/// in), or selects the feed when the url is subscribed already.
		/// </summary>
		private void CreateNewFeedAtNode(string url, TreeNode node) {
			url = url.Trim();
			if(url.Length == 0) return;

			RssFeed existingFeed = _appSettings.SubscribedFeeds.FindFeedByUrl(url);
			if(existingFeed != null) {
				TreeNode existingNode = existingFeed.Tag as TreeNode;
				if(existingNode != null) {
					_treeView.SelectedNode = existingNode;
					existingNode.EnsureVisible();
				}
				return;
			}

			TreeNode categoryNode = node;
			while(categoryNode != null && !(categoryNode.Tag is RssFeedsCategory))
				categoryNode = categoryNode.Parent;
			if(categoryNode == null)
				categoryNode = _treeView.Nodes[0];
			RssFeedsCategory category = (RssFeedsCategory)categoryNode.Tag;

			RssFeed feed = new RssFeed("", url);
			category.Feeds.Insert(0, feed);
			feed.ParentCategory = category;

			TreeNode tn = new TreeNode();
			tn.Tag = feed;
			feed.Tag = tn;
			tn.ImageIndex = 5;
			tn.SelectedImageIndex = 5;
			categoryNode.Nodes.Insert(0, tn);

			_treeView.SelectedNode = tn;
			tn.EnsureVisible();
			UpdateTreeNodeText(tn, true, false);
			UpdateNodePropertiesGrid();

			_appSettings.SubscriptionsNeedSave();
			_appSettings.SaveSubscriptions();

			feed.RefreshContents();
		}

		private void tbRssUrl_DragOver(object sender, DragEventArgs e) {
			e.Effect = e.Data.GetDataPresent(DataFormats.Text) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		// a link dropped on the address box opens the feed, as Enter does
		private void tbRssUrl_DragDrop(object sender, DragEventArgs e) {
			string text = e.Data.GetData(DataFormats.Text) as string;
			if(text == null || text.Trim().Length == 0) return;
			_tbRssUrl.Text = FixUrl(text.Trim());
			LoadRssFromRssUrlTextBox();
		}

		//
		// Refresh
		//
		private void miRefresh_Click(object sender, EventArgs e) {
			// the selected node, or the feed shown but not subscribed
			RssFeedNode feedNode = _treeView.SelectedNode != null ? _treeView.SelectedNode.Tag as RssFeedNode : null;
			if(feedNode == null)
				feedNode = _currentFeedNode;
			if(feedNode != null)
				feedNode.RefreshContents();
		}

		private void miRefreshAll_Click(object sender, EventArgs e) {
			_appSettings.SubscribedFeeds.RefreshContents();
		}

		private void tmrUpdateTreenodeText_Tick(object sender, EventArgs e) {
			_tmrUpdateTreenodeText.Stop();
			if(_treeNodesToUpdate.Count == 0) return;
			_treeView.BeginUpdate();
			try {
				foreach(TreeNode tn in _treeNodesToUpdate) {
					// nodes unsubscribed meanwhile are left alone
					if(tn.TreeView != null)
						UpdateTreeNodeText(tn, true, false);
				}
				_treeNodesToUpdate.Clear();
			} finally {
				_treeView.EndUpdate();
			}
		}

		private void QueueTreeNodeUpdate(TreeNode tn) {
			if(!_treeNodesToUpdate.Contains(tn))
				_treeNodesToUpdate.Add(tn);
			if(!_tmrUpdateTreenodeText.Enabled)
				_tmrUpdateTreenodeText.Start();
		}

		private void tmrAutoSave_Tick(object sender, EventArgs e) {
			try {
				_appSettings.SaveSubscriptions();
				_appSettings.SaveFeedContents();
				SaveFormState();
				_appSettings.SaveSettings();
			} catch(Exception ex) {
				_logger.Error("Autosave failed", ex);
			}
		}

		//
		// The model's refresh events: raised on worker threads, handled on the UI thread
		//
		private void InvokeOnUiThread(Delegate method, params object[] args) {
			if(IsDisposed || !IsHandleCreated) return;
			try {
				BeginInvoke(method, args);
			} catch(InvalidOperationException) {
				// the window was closed meanwhile
			}
		}

		private void RssFeed_NodeRefreshQueued(RssFeed feed) {
			InvokeOnUiThread(new NodeActionDelegate(OnNodeRefreshQueued), feed);
		}

		private void RssFeed_NodeRefreshBegin(RssFeed feed) {
			InvokeOnUiThread(new NodeActionDelegate(OnNodeRefreshBegin), feed);
		}

		private void RssFeed_NodeRefreshComplete(RssFeed feed, bool changed) {
			InvokeOnUiThread(new NodeRefreshCompleteDelegate(OnNodeRefreshComplete), feed, changed);
		}

		private void RssFeed_NodeRefreshException(RssFeed feed, Exception ex) {
			InvokeOnUiThread(new NodeRefreshExceptionDelegate(OnNodeRefreshException), feed, ex);
		}

		private static string GetFeedName(RssFeed feed) {
			return feed.Name == null || feed.Name.Length == 0 ? feed.Url : feed.Name;
		}

		private void OnNodeRefreshQueued(RssFeed feed) {
			_refreshingFeeds[feed] = feed;
		}

		private void OnNodeRefreshBegin(RssFeed feed) {
			_statusBarPanel1.Text = "Refreshing " + GetFeedName(feed) + "...";
		}

		private void EndOfRefresh(RssFeed feed) {
			_refreshingFeeds.Remove(feed);
			if(_refreshingFeeds.Count == 0)
				_statusBarPanel1.Text = "";
		}

		private void OnNodeRefreshComplete(RssFeed feed, bool changed) {
			EndOfRefresh(feed);
			if(feed.IsCommentFeedTo != null) {
				ShowCommentFeedItems(feed);
				return;
			}

			// a feed opened or subscribed without a name takes the feed's title
			bool named = false;
			if((feed.Name == null || feed.Name.Length == 0) && feed.Contents.Title.Length > 0) {
				feed.Name = MLHelper.ResolveHtmlEntities(feed.Contents.Title);
				named = true;
			}

			TreeNode tn = feed.Tag as TreeNode;
			if(tn == null) {
				// the feed shown but not subscribed
				if(feed == _currentFeedNode) {
					_btSubscribe.Enabled = true;
					_miSubscribeToCurrentFeed.Enabled = true;
					RefreshListView(feed, true);
					UpdateNodePropertiesGrid();
				}
				return;
			}

			tn.ForeColor = feed.HasError() ? Color.Red : Color.Empty;
			if(named) {
				_appSettings.SubscriptionsNeedSave();
				QueueTreeNodeUpdate(tn);
			}
			if(!changed) return;

			QueueTreeNodeUpdate(tn);
			RefreshListViewAfterChange(feed);
			AlertNewItems(feed);
		}

		private void OnNodeRefreshException(RssFeed feed, Exception ex) {
			EndOfRefresh(feed);
			_logger.Debug("Refresh of " + feed.Url + " failed: " + ex.Message);
			if(feed.IsCommentFeedTo != null) {
				ShowCommentFeedItems(feed);
				return;
			}
			_statusBarPanel1.Text = "Error refreshing " + GetFeedName(feed) + ": " + ex.Message;

			TreeNode tn = feed.Tag as TreeNode;
			if(tn != null) {
				tn.ForeColor = Color.Red;
				QueueTreeNodeUpdate(tn);
			}
			if(tn != null || feed == _currentFeedNode)
				RefreshListViewAfterChange(feed);
		}

		/// <summary>
		/// Shows the feed's new items when the feed, or a category it is in, is shown.
		/// </summary>
		private void RefreshListViewAfterChange(RssFeed feed) {
			if(_currentFeedNode == null) return;
			if(feed == _currentFeedNode) {
				RefreshListView(feed, true);
			} else if(_currentFeedNode is RssFeedsCategory && feed.HasAncestor(_currentFeedNode)) {
				// several feeds of a category often complete together: refresh once, a little later
				_delayedRefreshCategory = _currentFeedNode;
				_tmrDelayedCategoryRefresh.Stop();
				_tmrDelayedCategoryRefresh.Start();
			}
		}

		private void AlertNewItems(RssFeed feed) {
			if(!feed.GetActualAlertNewItems()) return;
			int count = 0;
			foreach(RssItem rssItem in feed.GetItems()) {
				if(rssItem.IsNew && !rssItem.IsDeleted)
					count++;
			}
			if(count == 0) return;
			_systemTrayIcon.ShowBalloonTip(_appSettings.AlertPopupTime * 1000, "SharpReader",
				GetFeedName(feed) + ": " + count + (count == 1 ? " new item" : " new items"), ToolTipIcon.Info);
		}

		/// <summary>
		/// Puts the items of a comment feed under their item, in place of the "Retrieving comments"
		/// row that ExpandListViewItem left there.
		/// </summary>
		private void ShowCommentFeedItems(RssFeed commentFeed) {
			RssItem parentItem = commentFeed.IsCommentFeedTo;
			parentItem.CommentFeedContents = commentFeed.Contents;
			parentItem.GetFeed().NeedsContentSave();

			ListViewItem retrievingLvItem = commentFeed.Tag as ListViewItem;
			commentFeed.Tag = null;
			if(retrievingLvItem == null || retrievingLvItem.ListView != _listView) return;

			int index = retrievingLvItem.Index;
			int indent = Win32API.GetListViewItemIndent(_listView, index);
			IList parentItems = FindParentItems(retrievingLvItem);
			_listView.BeginUpdate();
			try {
				retrievingLvItem.Remove();
				foreach(RssItem subItem in commentFeed.Contents.Items) {
					if(subItem.IsDeleted) continue;
					_listView.Items.Insert(index, CreateListViewItem(subItem, true, IMG_IDX_BLOGSPHERE_COMMENT_RESPONSE, parentItems));
					Win32API.SetListViewItemIndent(_listView, index, indent);
					index++;
				}
			} finally {
				_listView.EndUpdate();
			}
		}

		//
		// Rename and new category (RenameSelectedFeedNode, miAddCategory_Click)
		//
		private void treeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {
			// only Rename and Add category start an edit
			if(!_treeView.LabelEdit) {
				e.CancelEdit = true;
				return;
			}
			// the menu's shortcuts (Del, Ctrl+C, ...) must not act while the name is typed
			_treeView.ContextMenu = null;
		}

		private void treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
			_treeView.LabelEdit = false;
			_treeView.ContextMenu = _treeViewPopupMenu;
			TreeNode node = e.Node;
			bool noName = e.Label == null || e.Label.Trim().Length == 0;
			e.CancelEdit = true;

			if(node.Tag == null) {
				// a new category: created in the model, or dropped on Esc
				TreeNode parentNode = node.Parent;
				if(noName) {
					node.Remove();
					_treeView.SelectedNode = parentNode;
					return;
				}
				RssFeedsCategory parentCategory = (RssFeedsCategory)parentNode.Tag;
				RssFeedsCategory category = parentCategory.InsertSubCategory(node.Index, e.Label.Trim());
				node.Tag = category;
				category.Tag = node;
				UpdateTreeNodeText(node, true, false);
				// it was selected before it had a category
				treeView_AfterSelect(_treeView, new TreeViewEventArgs(node));
				SaveTreeState();
			} else {
				if(!noName) {
					((RssFeedNode)node.Tag).Name = e.Label.Trim();
					_nodeProperties.Refresh();
				}
				// the text shows the unread count beside the name
				UpdateTreeNodeText(node, false, false);
				if(noName) return;
				SaveTreeState();
			}
			_appSettings.SubscriptionsNeedSave();
		}

		//
		// Move by drag and drop
		//
		private void treeView_ItemDrag(object sender, ItemDragEventArgs e) {
			TreeNode node = e.Item as TreeNode;
			// the root stays
			if(node != null && node.Parent != null)
				_treeView.DoDragDrop(node, DragDropEffects.Move);
		}

		/// <summary>
		/// The category node a dragged node would go into when dropped on target: target itself or
		/// the category of the feed target; null where it may not go (its own subtree).
		/// </summary>
		private static TreeNode GetDropCategoryNode(TreeNode dragged, TreeNode target) {
			if(target == null || target == dragged) return null;
			TreeNode categoryNode = target.Tag is RssFeedsCategory ? target : target.Parent;
			if(categoryNode == null || ((RssFeedNode)categoryNode.Tag).HasAncestor((RssFeedNode)dragged.Tag))
				return null;
			return categoryNode;
		}

		private TreeNode GetNodeAtScreenPoint(int x, int y) {
			Point pt = _treeView.PointToClient(new Point(x, y));
			return _treeView.GetNodeAt(pt.X, pt.Y);
		}

		private void SetDropTargetNode(TreeNode node) {
			if(node == _dropTargetNode) return;
			if(_dropTargetNode != null) {
				_dropTargetNode.BackColor = _dropTargetBackColor;
				_dropTargetNode.ForeColor = _dropTargetForeColor;
			}
			_dropTargetNode = node;
			_tmrExpandTreeNode.Stop();
			if(node != null) {
				_dropTargetBackColor = node.BackColor;
				_dropTargetForeColor = node.ForeColor;
				node.BackColor = SystemColors.Highlight;
				node.ForeColor = SystemColors.HighlightText;
				_tmrExpandTreeNode.Start();
			}
		}

		private void treeView_DragOver(object sender, DragEventArgs e) {
			TreeNode target = GetNodeAtScreenPoint(e.X, e.Y);
			e.Effect = DragDropEffects.None;
			if(e.Data.GetDataPresent(typeof(TreeNode))) {
				TreeNode dragged = (TreeNode)e.Data.GetData(typeof(TreeNode));
				if(GetDropCategoryNode(dragged, target) != null)
					e.Effect = DragDropEffects.Move;
			} else if(e.Data.GetDataPresent(DataFormats.Text)) {
				// a link dropped on the tree is subscribed
				e.Effect = DragDropEffects.Copy;
			}
			SetDropTargetNode(e.Effect == DragDropEffects.None ? null : target);
		}

		private void treeView_DragDrop(object sender, DragEventArgs e) {
			SetDropTargetNode(null);
			TreeNode target = GetNodeAtScreenPoint(e.X, e.Y);
			if(e.Data.GetDataPresent(typeof(TreeNode))) {
				TreeNode dragged = (TreeNode)e.Data.GetData(typeof(TreeNode));
				TreeNode categoryNode = GetDropCategoryNode(dragged, target);
				if(categoryNode != null)
					MoveTreeNode(dragged, categoryNode, target == categoryNode ? null : target);
			} else if(e.Data.GetDataPresent(DataFormats.Text)) {
				string text = e.Data.GetData(DataFormats.Text) as string;
				if(text != null && text.Trim().Length > 0)
					CreateNewFeedAtNode(FixUrl(text.Trim()), target != null ? target : _treeView.Nodes[0]);
			}
		}

		/// <summary>
		/// Moves node into the category of categoryNode, before beforeNode, or first when that is
		/// null; in the model and in the tree alike.
		/// </summary>
		private void MoveTreeNode(TreeNode node, TreeNode categoryNode, TreeNode beforeNode) {
			RssFeedNode feedNode = (RssFeedNode)node.Tag;
			RssFeedsCategory category = (RssFeedsCategory)categoryNode.Tag;
			TreeNode oldParentNode = node.Parent;
			bool wasExpanded = node.IsExpanded;

			_treeView.BeginUpdate();
			try {
				feedNode.ParentCategory.Feeds.Remove(feedNode);
				node.Remove();
				int index = beforeNode != null ? beforeNode.Index : 0;
				category.Feeds.Insert(index, feedNode);
				feedNode.ParentCategory = category;
				categoryNode.Nodes.Insert(index, node);
				if(wasExpanded)
					node.Expand();
			} finally {
				_treeView.EndUpdate();
			}
			UpdateTreeNodeText(oldParentNode, true, false);
			UpdateTreeNodeText(node, true, false);
			_treeView.SelectedNode = node;
			SaveTreeState();
			_appSettings.SubscriptionsNeedSave();
		}

		private void treeView_DragLeave(object sender, EventArgs e) {
			SetDropTargetNode(null);
		}

		// a category hovered during a drag opens
		private void tmrExpandTreeNode_Tick(object sender, EventArgs e) {
			_tmrExpandTreeNode.Stop();
			if(_dropTargetNode != null)
				_dropTargetNode.Expand();
		}

		//
		// Tree commands
		//
		private static string GetSortName(RssFeedNode feedNode) {
			if(feedNode.Name != null && feedNode.Name.Length > 0)
				return feedNode.Name;
			RssFeed feed = feedNode as RssFeed;
			return feed != null ? feed.Contents.Title : "";
		}

		private void miSortByName_Click(object sender, EventArgs e) {
			TreeNode categoryNode = _treeView.SelectedNode;
			if(categoryNode == null) return;
			RssFeedsCategory category = categoryNode.Tag as RssFeedsCategory;
			if(category == null) return;

			List<RssFeedNode> feedNodes = new List<RssFeedNode>();
			foreach(RssFeedNode feedNode in category.Feeds)
				feedNodes.Add(feedNode);
			feedNodes.Sort(delegate(RssFeedNode a, RssFeedNode b) {
				return string.Compare(GetSortName(a), GetSortName(b), StringComparison.CurrentCultureIgnoreCase);
			});

			// the category's feeds and its child nodes keep the same order
			TreeNode selected = _treeView.SelectedNode;
			_treeView.BeginUpdate();
			try {
				List<TreeNode> expanded = new List<TreeNode>();
				foreach(TreeNode child in categoryNode.Nodes) {
					if(child.IsExpanded)
						expanded.Add(child);
				}
				category.Feeds.Clear();
				categoryNode.Nodes.Clear();
				foreach(RssFeedNode feedNode in feedNodes) {
					category.Feeds.Add(feedNode);
					categoryNode.Nodes.Add((TreeNode)feedNode.Tag);
				}
				foreach(TreeNode child in expanded)
					child.Expand();
			} finally {
				_treeView.EndUpdate();
			}
			if(_treeView.SelectedNode != selected)
				_treeView.SelectedNode = selected;
			SaveTreeState();
			_appSettings.SubscriptionsNeedSave();
		}

		private void treeViewPopupMenu_Popup(object sender, EventArgs e) {
			TreeNode tn = _treeView.SelectedNode;
			RssFeedNode feedNode = tn != null ? tn.Tag as RssFeedNode : null;
			bool isFeed = feedNode is RssFeed;
			bool isCategory = feedNode is RssFeedsCategory;

			_miRefresh.Enabled = feedNode != null;
			_miAddCategory.Enabled = isCategory;
			_miRenameFeed.Enabled = feedNode != null;
			_miUnsubscribeFeed.Enabled = feedNode != null && tn.Parent != null;
			_miCopyFeedLinkToClipboard.Enabled = isFeed;
			_miFeedLinkCosmos.Enabled = isFeed;
			_miMarkAllItemsRead.Enabled = feedNode != null;
			_miMarkAllItemsUnread.Enabled = feedNode != null;
			_miDeleteAllItems.Enabled = feedNode != null;
			_miSortByName.Enabled = isCategory;
			_miFeedProperties.Checked = _gbFeedProperties.Visible;
		}

		private void treeView_AfterSelectMenuState(object sender, TreeViewEventArgs e) {
			treeViewPopupMenu_Popup(_treeViewPopupMenu, EventArgs.Empty);
		}

		// a right click selects the node the menu is for
		private void treeView_MouseDown(object sender, MouseEventArgs e) {
			if(e.Button != MouseButtons.Right) return;
			TreeNode tn = _treeView.GetNodeAt(e.X, e.Y);
			if(tn != null)
				_treeView.SelectedNode = tn;
		}

		// a feed's web page opens in the pane
		private void treeView_DoubleClick(object sender, EventArgs e) {
			TreeNode tn = _treeView.SelectedNode;
			RssFeed feed = tn != null ? tn.Tag as RssFeed : null;
			if(feed == null) return;
			string webPageUrl = feed.Contents.WebPageUrl;
			if(webPageUrl != null && webPageUrl.Length > 0)
				OpenUrlInMiniBrowser(webPageUrl);
		}

		// the tree's commands are its menu's shortcuts; Enter goes on to the node's items
		private void treeView_KeyDown(object sender, KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter && e.Modifiers == Keys.None && !_treeView.LabelEdit) {
				_listView.Focus();
				e.Handled = true;
			}
		}

		private void treeView_AfterExpand(object sender, TreeViewEventArgs e) {
			SaveTreeState();
		}

		private void treeView_AfterCollapse(object sender, TreeViewEventArgs e) {
			SaveTreeState();
		}

		// the path of a category: the names from the root, tab separated
		private static string GetTreeNodePath(TreeNode tn) {
			string path = ((RssFeedNode)tn.Tag).Name;
			for(TreeNode parent = tn.Parent; parent != null; parent = parent.Parent)
				path = ((RssFeedNode)parent.Tag).Name + "\t" + path;
			return path;
		}

		private static void AppendExpandedPaths(TreeNode tn, StringBuilder sb) {
			if(!(tn.Tag is RssFeedsCategory)) return;
			if(tn.IsExpanded)
				sb.Append(GetTreeNodePath(tn)).Append('\n');
			foreach(TreeNode child in tn.Nodes)
				AppendExpandedPaths(child, sb);
		}

		/// <summary>
		/// Keeps the open categories in FormState.TreeState, one path a line.
		/// </summary>
		private void SaveTreeState() {
			if(!_treeStateRestored || _treeView.Nodes.Count == 0) return;
			StringBuilder sb = new StringBuilder();
			AppendExpandedPaths(_treeView.Nodes[0], sb);
			FormState state = _appSettings.Form;
			state.TreeState = sb.ToString();
			_appSettings.Form = state;
		}

		private void RestoreTreeState() {
			string treeState = _appSettings.Form.TreeState;
			if(treeState != null && _treeView.Nodes.Count > 0)
				RestoreExpanded(_treeView.Nodes[0], new List<string>(treeState.Split('\n')));
			_treeStateRestored = true;
		}

		private static void RestoreExpanded(TreeNode tn, List<string> paths) {
			if(!(tn.Tag is RssFeedsCategory)) return;
			if(paths.Contains(GetTreeNodePath(tn)))
				tn.Expand();
			else
				tn.Collapse();
			foreach(TreeNode child in tn.Nodes)
				RestoreExpanded(child, paths);
		}

		// the stand-in tree asks for nothing; a node asked about shows its name and count
		private void _treeView_GetNodeInfo(object sender, TreeNode node) {
			if(node != null && node.Tag is RssFeedNode)
				UpdateTreeNodeText(node, false, false);
		}

		// Tools > Feed Properties and the tree menu: show or hide the properties pane
		private void miFeedProperties_Click(object sender, EventArgs e) {
			bool show = !_gbFeedProperties.Visible;
			_gbFeedProperties.Visible = show;
			_miFeedProperties2.Checked = show;
			_miFeedProperties.Checked = show;
			FormState state = _appSettings.Form;
			state.ShowFeedProps = show;
			_appSettings.Form = state;
			if(show)
				_nodeProperties.Focus();
		}
	}
}
