using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using mshtml;
using SHDocVw;
using log4net;
using SharpReader.UI;
using SharpReader.Model;
using SharpReader.Util;
using SharpReader.Blogsphere;
using SharpReader.Settings;
using SharpReader.OPML;

namespace SharpReader.UI {
	public partial class SharpReaderForm : Form, IMessageFilter, DWebBrowserEvents {
       /// <summary>
       /// The window handles two raw messages here. WM_QUERYENDSESSION sets _forceShutdown first,
       /// so the Closing handler lets the form close instead of hiding it. WM_COPYDATA carries a
       /// feed URL from another process.
       /// </summary>
       protected override void WndProc(ref Message msg)
		{
			if(msg.Msg == Win32API.WM_QUERYENDSESSION) {
				_logger.Debug("Caught WM_QUERYENDSESSION - shutting down application...");
				_forceShutdown = true;
				ExitApplication();
			} else if(msg.Msg == Win32API.WM_COPYDATA)	{
				COPYDATASTRUCT st = (COPYDATASTRUCT)Marshal.PtrToStructure(msg.LParam, typeof(COPYDATASTRUCT));
				// lpData is read as a UTF-16 string, so the sending process must pack the URL as
				// UTF-16 with a terminating null.
				string rssUrl = Marshal.PtrToStringUni(st.lpData);

				// redirect url from FireFox
				_tbRssUrl.Text = FixUrl(rssUrl.Trim());
				// A blank or whitespace-only URL loads nothing, but the window is still brought to
				// the front.
				if(_tbRssUrl.Text.Length > 0)
					LoadRssFromRssUrlTextBox();
				
				// show ourselves if we are hidden or minimized
				ShowForm();		
			}

			// The base handler is always called, including after the two cases above, so default
			// processing still happens.
			base.WndProc (ref msg);
		}

		//
		// IMessageFilter
		//
        private Control GetControlAt(Control ctrl, Point screenCoords)
		{
			// Recursion descends through child controls to the innermost control under the point.
			// It returns ctrl itself when no child is hit, so the result is never null.
			Point pt = ctrl.PointToClient(screenCoords);
			Control c = ctrl.GetChildAtPoint(pt);
			if(c == null)
				return ctrl;
			else
				return GetControlAt(c, screenCoords);
		}

        /// <summary>
        /// This filter runs before any control sees the message. Returning true swallows the
        /// message; returning false lets normal dispatch continue.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
		{
			try {
				switch(m.Msg) {
					case Win32API.WM_MOUSEWHEEL: {
							// MousePosition is in screen coordinates, and those are the
							// coordinates packed into the forwarded lParam.
							Point mpos = MousePosition;
							Point p = PointToClient(mpos);

							// if we're over the DHtmlHost control, then this message is 
							// destined for the Explorer control's HTML child window
							if(_webBrowser.Bounds.Contains(p)) {
								// The wheel message is forwarded to the HTML child window of the
								// browser. That child needs focus for the scroll to take effect,
								// so the previous focus is saved here and restored afterwards.
								IntPtr oldFocus = Win32API.GetFocus();

								// set focus to the web browser control
								_webBrowser.Focus();
								IntPtr focus = Win32API.GetFocus();
								// GW_CHILD
								IntPtr htmlDoc = Win32API.GetWindow(focus, new IntPtr(5));

								// give focus to the HTML page in the Explorer control
								Win32API.SetFocus(htmlDoc);

								// send the message
								Win32API.SendMessage(htmlDoc, Win32API.WM_MOUSEWHEEL, m.WParam.ToInt32(), (mpos.Y << 16) + mpos.X);

								// restore focus
								Win32API.SetFocus(oldFocus);

								return true;
							} else {
								// find the control that should receive this mouse message
								Control ctrl = GetControlAt(this, mpos);
								if(ctrl != null) {
									// lParam packs Y into the high word and X into the low word.
									// For example, X=300 and Y=200 gives (200<<16)+300 = 13107500.
									Win32API.SendMessage(ctrl.Handle, Win32API.WM_MOUSEWHEEL, (int)m.WParam, (mpos.Y << 16) + mpos.X);
									return true;
								}
							}
						}
						break;
					// Left and right button down (0x201, 0x204) count as user activity. Restarting
					// the timer pushes the auto-save back, so it only fires after a quiet period.
					case Win32API.WM_LBUTTONDOWN: 
					case Win32API.WM_RBUTTONDOWN: 
						_tmrAutoSave.Stop();
						_tmrAutoSave.Start();
						break;

					case Win32API.WM_KEYDOWN: {
							_tmrAutoSave.Stop();
							_tmrAutoSave.Start();

							if(_formIsActive) {
								// Only the low 16 bits of wParam hold the virtual-key code.
								Keys keyCode = (Keys)((long)m.WParam & 0xFFFF);

								// Ctrl must be the only modifier held, because ModifierKeys is
								// compared for equality. Ctrl+Shift+Up therefore does not match.
								if(keyCode == Keys.Up && Control.ModifierKeys == Keys.Control) {
									GotoUnreadItem(false);
									return true;
								} else if(keyCode == Keys.Down && Control.ModifierKeys == Keys.Control) {
									GotoUnreadItem(true);
									return true;
								} else if(keyCode == Keys.Delete && Control.ModifierKeys == Keys.Control) {
									if(_listView.Focused) {
										DeleteSelectedItem(true);
										return true;
									}
								} else if(keyCode == Keys.Tab) {
									// Plain Tab moves focus tree → properties or list → browser.
									// The Shift+Tab branch below moves the other way.
									if(Control.ModifierKeys == Keys.None) {
										if(_treeView.Focused) {
											if(_gbFeedProperties.Visible)
												_nodeProperties.Focus();
											else
												_listView.Focus();
											return true;
										} else if(_listView.Focused) {
											FocusWebBrowser();
											return true;
										}
									} else {
										if(Control.ModifierKeys == Keys.Shift && _listView.Focused) {
											if(_gbFeedProperties.Visible)
												_nodeProperties.Focus();
											else
												_treeView.Focus();
											return true;
										}
									}
								} else if(keyCode == Keys.Space && Control.ModifierKeys == Keys.None) {
									// The tree view is excluded while it is editing a label, so
									// Space can still be typed into the node name.
									if(_listView.Focused || (_treeView.Focused && !_treeView.LabelEdit)) {
										bool reachedEnd = true;
										IHTMLDocument2 doc = (IHTMLDocument2)_webBrowser.Document;
										if(doc != null) {
											IHTMLElement2 bodyTag = (IHTMLElement2)doc.body;
											if(bodyTag != null) {
												int oldScrollTop = bodyTag.scrollTop;
												// put the scroll height "offscreen" to make the scroller scroll as much as possible
												// (let it decide the scroll height)
												bodyTag.scrollTop = oldScrollTop + Math.Max(20, _webBrowser.ClientRectangle.Height - 30);
												int newScrollTop = bodyTag.scrollTop;
												// if the scroll location did not change, then we reached the end of the topic
												reachedEnd = newScrollTop == oldScrollTop;
											}
										}
										if(reachedEnd) {
											miMarkRead_Click(_listView, new EventArgs());
											GotoUnreadItem(_appSettings.GoOnDelete == MoveType.Next);
										}

										// stop the message from going any further, else VK_SPACE will be propagated to the mshtml control
										return true;
									}
								} else if(keyCode == Keys.F5 && Control.ModifierKeys == Keys.Shift) {
									((RssFeedsCategory)_treeView.Nodes[0].Tag).RefreshContents();
									return true;
								} else if(keyCode == Keys.F6 && Control.ModifierKeys == Keys.None) {
									_treeView.Focus();
									return true;
								} else if(keyCode == Keys.F7 && Control.ModifierKeys == Keys.None) {
									_listView.Focus();
									return true;
								} else if(keyCode == Keys.F8 && Control.ModifierKeys == Keys.None) {
									FocusWebBrowser();
									return true;
								}
							}
						}
						break;
				}
			} catch(Exception ex) {
				// we're an IMessageFilter and no exceptions have the opportunity to be caught.
				// do it ourselves.
				OnThreadException(this, new ThreadExceptionEventArgs(ex));
			}

			// Reached for unhandled keys and for wheel events with no target control, so they pass
			// through normally.
			return false;
		}

		private void FocusWebBrowser() 
		{
			_webBrowser.Focus();
			IHTMLDocument2 doc = (IHTMLDocument2)_webBrowser.Document;
			if(doc == null) return;
			IHTMLElement2 bodyTag = (IHTMLElement2)doc.body;
			if(bodyTag == null) return;
				bodyTag.focus();
		}

		private void UpdateFilter() 
		{
			Cursor = Cursors.WaitCursor;
			try {
				// only use the filters if the UI is visible
				if(!_gbFilter.Visible) {
					RssItem.Filter = RssItemFilter.EMPTY_FILTER;
				} else {
					string filterText = _tbFilter.Text.Trim();

					// if any of the filter controls are set, then setup a filter
					if(filterText.Length > 0 || _cbFilterAge.SelectedIndex != 0 || 
						_cbUnreadOnly.Checked || _cbLocked.Checked || _cbFlag.SelectedIndex != 0) {
						// Split() with no arguments splits on any whitespace, so runs of spaces
						// produce empty words. hilightSearchWords skips those empty words.
						string[] filterWords = (filterText.Length > 0) ? filterText.Split() : new string[0];
						// FILTER_AGE_MINUTES is indexed by the combo box index, so both must list
						// the same entries in the same order. The flag index is shifted down by
						// one, so the first entry maps to -1.
						RssItem.Filter = new RssItemFilter(filterWords, 
							FILTER_AGE_MINUTES[_cbFilterAge.SelectedIndex],
							_cbUnreadOnly.Checked, _cbLocked.Checked,
                            _cbFlag.SelectedIndex - 1);
					} else {
						RssItem.Filter = RssItemFilter.EMPTY_FILTER;
					}
				}
				hilightSearchWords();

				// refresh the currently displayed items (and don't use cached feed item values)
				if(_treeView.Nodes.Count > 0) {
					// Passing false bypasses cached item values, so the list reflects the new
					// filter.
					if(_currentFeedNode != null)
						RefreshListView(_currentFeedNode, false);
					_treeView.BeginUpdate();
					try {
                        TreeNode nodeRoot = _treeView.Nodes[0];
						_logger.Debug("updating node " + DateTime.Now);
                        // Node texts are recomputed from the root down so the counts shown match
                        // the filter.
                        UpdateTreeNodeText(nodeRoot, false, true);
						_logger.Debug("done " + DateTime.Now);
                    } finally {
						_treeView.EndUpdate();
					}
				}

				// by default keep focus on the list view
				_listView.Focus();
			} finally {
				Cursor = Cursors.Default;
			}
		}
		
        private void cbFilterAge_SelectedIndexChanged(object sender, System.EventArgs e)
		{	
        }

        private void miFilter_Click(object sender, System.EventArgs e)
		{	
			_miFilter.Checked = !_miFilter.Checked;
			_gbFilter.Visible = _miFilter.Checked;
			if(_miFilter.Checked) {
				_tbFilter.Focus();
			} else {
				// DoEvents lets the panel hide and repaint before the possibly slow filter update
				// runs.
				Application.DoEvents();
				UpdateFilter();
			}
		}

        private void btApplyFilter_Click(object sender, System.EventArgs e)
		{			
			((DropdownStringSource)_formManager.GetStringSource(_tbFilter)).AddString(_tbFilter.Text);
			UpdateFilter();
        }

		private void miCopyFeedLinkToClipboard_Click(object sender, System.EventArgs e)
		{
			if(_treeView.SelectedNode != null) {
				RssFeed rssFeed = _treeView.SelectedNode.Tag as RssFeed;
				if(rssFeed != null) {
					String webPageUrl = rssFeed.Contents.WebPageUrl;
					if( webPageUrl != null && webPageUrl.Length > 0 ) {
						Clipboard.SetDataObject(webPageUrl);
                    }
				}
			}
		}

		void tmrDelayedCategoryRefresh_Tick(object sender, EventArgs e) {
			_tmrDelayedCategoryRefresh.Stop();
			// Refreshes only if the category scheduled for refresh is still the one being
			// displayed; otherwise the tick does nothing.
			if(_delayedRefreshCategory != null && _delayedRefreshCategory == _currentFeedNode)
				RefreshListView(_currentFeedNode, true);
		}

		private void treeView_MouseMove(object sender, MouseEventArgs e)
		{
			TreeNode tn = _treeView.GetNodeAt(e.X, e.Y);
			// The tooltip is rebuilt only when the pointer moves onto a different node, not on
			// every mouse move.
			if(tn != _toolTippedTreeNode) {
				_toolTippedTreeNode = tn;
				_treeViewToolTip.Active = false;
				if(tn != null) {
					RssFeed rssFeed = tn.Tag as RssFeed;
					if(rssFeed != null) {
						RssFeedContents rssContents = rssFeed.Contents;
						string tooltip = MLHelper.ResolveHtmlEntities(rssContents.Title);
						if(rssContents.Description.Length > 0) {
							tooltip += "\n" + MLHelper.ResolveHtmlEntities(MLHelper.RemoveTags(rssContents.Description));
						}
						_treeViewToolTip.SetToolTip(_treeView, tooltip);
						_treeViewToolTip.Active = true;
					}
				}
			}
		}

		private void miExportSubscriptions_Click(object sender, System.EventArgs e)
		{
			if(_saveSubscriptionsDialog.ShowDialog() == DialogResult.OK) {
				Cursor = Cursors.WaitCursor;
				try {
					Opml opml = new Opml(_appSettings.SubscribedFeeds);
					using(StreamWriter sw = File.CreateText(_saveSubscriptionsDialog.FileName)) {
						Opml.Serializer.Serialize(sw, opml);
					}
				} finally {
					Cursor = Cursors.Default;
				}
			}
		}

		private void miImportSubscriptions_Click(object sender, System.EventArgs e)
		{
			if(_loadSubscriptionsDialog.ShowDialog() == DialogResult.OK) {
				Cursor = Cursors.WaitCursor;
				RssFeedsCategory newCategory;
				try {
					Opml opml;
					using(StreamReader sr = File.OpenText(_loadSubscriptionsDialog.FileName)) {
						XmlTextReader xmlReader = new XmlTextReader(sr);
						// Setting the resolver to null stops the reader from fetching external
						// DTDs or entities named in the imported file.
						xmlReader.XmlResolver = null;
						opml = (Opml)Opml.Serializer.Deserialize(xmlReader);
					}

					newCategory = opml.ToRssFeedsCategory(_appSettings.SubscribedFeeds);
					// a file without <body> holds no subscriptions
					if(newCategory == null)
						return;
					// Keeps only the file name of the path.
					string subscriptionName = Path.GetFileName(_loadSubscriptionsDialog.FileName);
					newCategory.Name = "Imported from " + subscriptionName;
					if(opml.Head != null && opml.Head.Title != null)
						newCategory.Name = newCategory.Name + " (" + opml.Head.Title + ")";

					newCategory.ParentCategory = _appSettings.SubscribedFeeds;
					// The imported category is inserted at position 0 in both the settings model
					// and the tree, so the two stay index-aligned.
					_appSettings.SubscribedFeeds.Feeds.Insert(0, newCategory);

					// go through the entire sub-category tree when adding the items
					TreeNode newNode = SyncNodeToForm(newCategory);
                    _treeView.Nodes[0].Nodes.Insert(0, newNode);
					newNode.ExpandAll();

					_appSettings.SubscriptionsNeedSave();
					_appSettings.SaveSubscriptions();
				} finally {
					Cursor = Cursors.Default;
				}

				// DoEvents lets the new tree nodes paint before the feed refreshes start.
				Application.DoEvents();

				// refresh contents of all feeds in the category
				newCategory.RefreshContents();
			}
		}

        private void tmrShowPage_Tick(object sender, System.EventArgs e)
        {
			_tmrShowPage.Stop();

			// FocusedItem can still be returned after the item has lost focus, so the Focused flag
			// is checked as well.
			if(_listView.FocusedItem == null || !_listView.FocusedItem.Focused) {
				ClearBrowserPanel();
				return;
			}
			ListViewItem lvItem = _listView.FocusedItem;

			// update the expansion state, so that we can show/hide the plus state and expand node
			UpdateListViewItemExpansionState(lvItem);
			UpdateLockIcon(lvItem);

			RssItem rssItem = lvItem.Tag as RssItem;
			if(rssItem != null) {
				// display normal fonts if read, bold otherwise
				if(rssItem.IsRead) {
					setListviewItemFont(lvItem, rssItem.IsUpdated ? _appSettings.UpdatedFont : _appSettings.DefaultFont);
				} else {
					setListviewItemFont(lvItem, _appSettings.UnreadFont);
				}

				// show RssItem
				SetBrowserHtml(rssItem);

				// mark feed read if it has been unread for a few seconds
				if(rssItem.IsUnreadOrUpdated) {
					_tmrMarkItemRead.Start();
				}
			} else {
				// open links in an external browser when in blogsphere mode
				if(lvItem.Tag != null) {
					// A row tagged with something other than an RssItem is assumed to hold an
					// AHref link row.
					OpenUrlInMiniBrowser(((AHref)lvItem.Tag).Link);
				}
			}
        }

		private bool hasChildren(RssItem rssItem, IList inReponseToItems) {
			// A comment feed counts as having children when the comment count is nonzero or
			// unknown (not zero). It also counts when the item has left its feed.
			if(rssItem.CommentRss != null && (rssItem.NumberOfComments != 0 || !rssItem.StillInFeed))
				return true;
			return BlogSphere.HasLinksOrResponses(rssItem, inReponseToItems);
		}

		private void UpdateListViewItemExpansionState(ListViewItem lvItem) {
			// if it is already in the expanded state, dont bother updating its expansion state 
			// (since its children were added, when it was switched to the expanded state)
			if(lvItem.StateImageIndex != 1) {
				IList parentItems = FindParentItems(lvItem);
				// The item itself is added to the ancestor list so lookups exclude it as well as
				// its parents.
				parentItems.Add(lvItem.Tag);

				bool isExpandable;
				RssItem rssItem = lvItem.Tag as RssItem;
				if(rssItem != null) {
					isExpandable = hasChildren(rssItem, parentItems);
				} else if(lvItem.Tag != null) {
					AHref aHref = (AHref)lvItem.Tag;
					isExpandable = BlogSphere.GetResponseItems(aHref.Link, parentItems).Count > 0;
				} else {
					isExpandable = false;
				}

				lvItem.StateImageIndex = isExpandable ? 0 : -1;
			}
		}

        private void SharpReaderForm_Closing(object sender, CancelEventArgs e)
        {		
			if(!_forceShutdown) {
				// Closing from the UI only minimizes and hides the window. A real exit needs
				// _forceShutdown set first.
				e.Cancel = true;
				WindowState = FormWindowState.Minimized;

				// IsVisible property is false when WindowState == Minimized and Hide() is called, 
				// which is what SharpReaderApp uses to determine if the window is visible
				Hide();
			}
        }

		private void listView_MouseDown(object sender, MouseEventArgs e)
		{
			// determine if the MouseDown message was on the item state image
			LV_HITTESTINFO lvhti = new LV_HITTESTINFO();
			lvhti.pt.x = e.X;
			lvhti.pt.y = e.Y;
			lvhti.flags = 0;
			lvhti.iItem =
			lvhti.iSubItem = 0;

			Win32API.SendMessage(_listView.Handle, Win32API.LVM_SUBITEMHITTEST, 0, ref lvhti);
			// Only a click on the state icon (the plus/minus) toggles expansion; a click elsewhere
			// on the row is ignored here.
			if(lvhti.flags == ListViewHitTestFlags.LVHT_ONITEMSTATEICON) {
				ListViewStateItemClick(_listView.Items[lvhti.iItem]);
			}
		}

		private void ListViewStateItemClick(ListViewItem lvItem) {
			switch(lvItem.StateImageIndex) {
				// has children, collapsed
				case 0:
					ExpandListViewItem(lvItem);
					break;
				// has children, expanded
				case 1:
					CollapseListViewItem(lvItem);
					break;
			}
		}

		private void CollapseListViewLevel(int indentLevel) {
			// save index of currently focused item, update after collapsing
			int focusedItem = (_listView.FocusedItem != null) ? _listView.FocusedItem.Index : -1;

			_listView.BeginUpdate();
			try {
				// Iterates backwards so that removing a row does not shift the rows still to be
				// visited. Focused rows at or above a removed row move up by one.
				for(int s = _listView.Items.Count - 1; s >= 0; s--) {
					int lvItemLevel = Win32API.GetListViewItemIndent(_listView, s);
					if(lvItemLevel > indentLevel) {
						_listView.Items.RemoveAt(s);
						if(s <= focusedItem)
							focusedItem--;
					} else if(lvItemLevel == indentLevel) {
						if(_listView.Items[s].StateImageIndex == 1) {
							_listView.Items[s].StateImageIndex = 0;
						}
					}
				}
			} finally {
				_listView.EndUpdate();
			}

			// need to give it a chance to update
			Application.DoEvents();

			// restore the focused item
			if(focusedItem >= 0) {
				ListViewItem focusedLvItem = _listView.Items[focusedItem];
				focusedLvItem.Focused = true;
				focusedLvItem.Selected = true;
			}
		}

		private ListViewItem FindParentListViewItem(ListViewItem lvItem) {
			// if item is at indent level zero, then it has no parent item
			int indent = Win32API.GetListViewItemIndent(_listView, lvItem.Index);
			if(indent == 0) {
				return null;
			}

			// parent item will be earliest sibling to this item at a lesser indent level than us
			int parentIndex = lvItem.Index - 1;
			// Walks upward to the nearest row with a smaller indent, which is the parent in this
			// flattened tree.
			for(; parentIndex >= 0 && Win32API.GetListViewItemIndent(_listView, parentIndex) >= indent; parentIndex--) {}

			// did we find a parent item ?
			if(parentIndex >= 0) {
				return _listView.Items[parentIndex];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Returns ancestors nearest first, root last. The result is empty for a top-level row.
		/// </summary>
		private IList FindParentItems(ListViewItem lvItem) {
			ArrayList parentItems = new ArrayList(8);
			for(;;) {
				ListViewItem parentLvItem = FindParentListViewItem(lvItem);
				if(parentLvItem == null) {
					break;
				}
				parentItems.Add(parentLvItem.Tag);
				lvItem = parentLvItem;
			}

			return parentItems;
		}

		private void ExpandListViewItem(ListViewItem lvItem) {
			if(lvItem != null	&& lvItem.StateImageIndex == 0) {
				// get the index of the item, and the indent level
				int index = lvItem.Index;
				int indentLevel = Win32API.GetListViewItemIndent(_listView, index);

				// save index of currently focused item, update after expanding
				int focusedItem = (_listView.FocusedItem != null) ? _listView.FocusedItem.Index : -1;

				// find parent of expanding item, so we don't add an item that is a parent of the expanding item, which would result in
				// an infinite loop.
				IList parentItems =FindParentItems(lvItem);

				// Find some item type specific items: responses, links, and identical items
				_listView.BeginUpdate();
				IList responseItems;
				IList linkItems;
				IList identicalItems;
				IList nonItemLinks;
				try {
					parentItems.Add(lvItem.Tag);
					RssItem rssItem = lvItem.Tag as RssItem;
					if(rssItem != null) {
						responseItems = BlogSphere.GetResponseItems(rssItem, parentItems);
						linkItems = BlogSphere.GetLinks(rssItem, parentItems);
						identicalItems = BlogSphere.GetIndenticalItems(rssItem, parentItems);
						nonItemLinks = BlogSphere.GetNonItemLinks(rssItem, parentItems);
					} else {
						linkItems = BlogSphere.EMPTY_LIST;
						identicalItems = BlogSphere.EMPTY_LIST;
						nonItemLinks = BlogSphere.EMPTY_LIST;
						responseItems = BlogSphere.GetResponseItems(((AHref)lvItem.Tag).Link, parentItems);
					}

					// add the items to the listview after those in the rssItem
					ArrayList itemsToAdd = new ArrayList(responseItems.Count + linkItems.Count + identicalItems.Count + nonItemLinks.Count + 1);
					if(rssItem != null && rssItem.CommentRss != null) {
						// remove the comment feed items from the response items, so they
						// are not added twice
						if(rssItem.CommentFeedContents != null) {
							// Deleted comments are never added, so they are also left in
							// responseItems.
							foreach(RssItem subItem in rssItem.CommentFeedContents.Items) {
								if(!subItem.IsDeleted)
									responseItems.Remove(subItem);
							}
						}

						// if all comments of this item have already been retrieved, add them directly
						if(rssItem.StillInFeed && rssItem.CommentFeedContents != null && rssItem.NumberOfComments >= 0 &&
							rssItem.CommentFeedContents.Items.Count >= rssItem.NumberOfComments) {
							foreach(RssItem subItem in rssItem.CommentFeedContents.Items) {
								if(!subItem.IsDeleted)
									itemsToAdd.Add(CreateListViewItem(subItem, true, IMG_IDX_BLOGSPHERE_COMMENT_RESPONSE, parentItems));
							}
						} else if(!rssItem.StillInFeed || rssItem.NumberOfComments != 0) {
							// add an empty subItem to inidicate "retrieving subItems" ..

							// add a list view item to understand when we have refreshed the feed
							ListViewItem retrievingLvItem = new ListViewItem("Retrieving comments...", IMG_IDX_BLOGSPHERE_COMMENT_RESPONSE);
							retrievingLvItem.Font = new Font(_appSettings.UnreadFont, FontStyle.Italic);
							retrievingLvItem.ForeColor = Color.Brown;
							retrievingLvItem.StateImageIndex = -1;
							itemsToAdd.Add(retrievingLvItem);

							// refresh the CommentRss feed
							RssFeed myFeed = rssItem.GetFeed();
							// An existing comment feed object is reused when there is one. Its Tag
							// points at the placeholder row so the refresh can find and replace
							// it.
							RssFeed newFeed = rssItem.CommentFeedContents != null ? rssItem.CommentFeedContents.Feed : new RssFeed();
							newFeed.Url = rssItem.CommentRss;
							newFeed.IsCommentFeedTo = rssItem;
							newFeed.Name = "CommentFeed for \"" + rssItem.Title + "\"";
							newFeed.AutoOpenLinks = AutoOpenLinkEnum.Never;
							newFeed.AuthPassword = myFeed.AuthPassword;
							newFeed.AuthUserName = myFeed.AuthUserName;
							newFeed.Tag = retrievingLvItem;

							// update the list view item when the rss feed contents have been updated
							newFeed.RefreshContents();
						}
					}

					// items that are reponses to us
					foreach(RssItem subItem in responseItems) {
						itemsToAdd.Add(CreateListViewItem(subItem, true, IMG_IDX_BLOGSPHERE_RESPONSE, parentItems));
					}
					
					// non-item links
					foreach(AHref href in nonItemLinks) {
						itemsToAdd.Add(CreateListViewItemForLink(href));
					}

					// links that we have
					foreach(RssItem subItem in linkItems) {
						itemsToAdd.Add(CreateListViewItem(subItem, true, 9, parentItems));
					}

					// response items that have identical links
					foreach(RssItem subItem in identicalItems) {
						itemsToAdd.Add(CreateListViewItem(subItem, true, IMG_IDX_BLOGSPHERE_SAME_LINK, parentItems));
					}

					// add all the items to the ListView, just after the parent item
					foreach(ListViewItem newLvItem in itemsToAdd) {
						// Each insert goes directly below the parent, so the rows end up in
						// reverse order of itemsToAdd.
						_listView.Items.Insert(index + 1, newLvItem);
						Win32API.SetListViewItemIndent(_listView, index + 1, indentLevel + 1);
					}
					// update the focused item index
					if(index < focusedItem)
						focusedItem += itemsToAdd.Count;

					// update the state image of the expanded item
					if(itemsToAdd.Count > 0) {
						((ListViewItem)itemsToAdd[0]).EnsureVisible();
						lvItem.EnsureVisible();
						lvItem.StateImageIndex = 1;
					} else {
						// An expansion that finds no children clears the plus sign for this row.
						lvItem.StateImageIndex = -1;
					}
				} finally {
					_listView.EndUpdate();
				}

				// need to give it a chance to update
				Application.DoEvents();

				// restore the focused item
				if(focusedItem >= 0) {
					ListViewItem focusedLvItem = _listView.Items[focusedItem];
					focusedLvItem.Focused = true;
					focusedLvItem.Selected = true;
				}
			}
		}

		private void CollapseListViewItem(ListViewItem lvItem) {
			if(lvItem != null && lvItem.StateImageIndex == 1) {
				// save index of currently focused item, update after collapsing
				int focusedItem = (_listView.FocusedItem != null) ? _listView.FocusedItem.Index : -1;

				// do the collapse
				_listView.BeginUpdate();
				try {
					lvItem.StateImageIndex = 0;

					int index = lvItem.Index;
					int indentLevel = Win32API.GetListViewItemIndent(_listView, index);
					int c = index + 1;

					// Removes rows at c repeatedly until it reaches a row whose indent is not
					// deeper than the parent's. That row is either a sibling or the end of the
					// list.
					while(c < _listView.Items.Count && Win32API.GetListViewItemIndent(_listView, c) > indentLevel) {
						_listView.Items.RemoveAt(c);

						// update focused item
						if(c < focusedItem)
							focusedItem--;
						else if(c == focusedItem)
							focusedItem = index;
					}
				} finally {
					_listView.EndUpdate();
				}

				// need to give it a chance to update
				Application.DoEvents();

				// restore the focused item
				if(focusedItem >= 0) {
					ListViewItem focusedLvItem = _listView.Items[focusedItem];
					focusedLvItem.Focused = true;
					focusedLvItem.Selected = true;
				}
			}
		}

		private void listView_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Left && !e.Control && !e.Alt && !e.Shift) {
				ListViewItem lvItem = _listView.FocusedItem;
				// Left collapses an expanded row, otherwise it moves to the parent row. Right
				// expands a collapsed row, otherwise it moves to the first child row.
				if(lvItem != null)
					if(lvItem.StateImageIndex == 1) {
					CollapseListViewItem(_listView.FocusedItem);
					e.Handled = true;
				} else {
					ListViewItem parentLvItem = FindParentListViewItem(lvItem);
					if(parentLvItem != null) {
						_listView.SelectedItems.Clear();
						parentLvItem.Focused = true;
						parentLvItem.Selected = true;
						parentLvItem.EnsureVisible();
						e.Handled = true;
					}
				}
			} else if(e.KeyCode == Keys.Right && !e.Control && !e.Alt && !e.Shift) {
				ListViewItem lvItem = _listView.FocusedItem;
				if(lvItem != null)
					if(lvItem.StateImageIndex == 0) {
					ExpandListViewItem(_listView.FocusedItem);
					e.Handled = true;
				} else if(lvItem.StateImageIndex == 1 && lvItem.Index + 1 < _listView.Items.Count) {
					_listView.SelectedItems.Clear();
					ListViewItem firstChild = _listView.Items[lvItem.Index + 1];
					firstChild.Focused = true;
					firstChild.Selected = true;
					firstChild.EnsureVisible();
					e.Handled = true;
				}
			} else if(e.KeyCode == Keys.B && e.Control && !e.Alt && !e.Shift) {
				ShowPluginsPopupMenu();
				e.Handled = true;
			}
		}

		private void listView_Enter(object sender, EventArgs e)
		{
			// make sure that an item has focus when we enter the listview
			if(_listView.FocusedItem == null && _listView.Items.Count > 0) {
				_listView.Items[0].Focused = true;
				_listView.Items[0].Selected = true;
			}
		}

		private void miOpenRssFeed_Click(object sender, System.EventArgs e)
		{
			using(OpenFeedForm openFeedForm = new OpenFeedForm())
			{
				if(openFeedForm.ShowDialog(this) == DialogResult.OK) {
					if(openFeedForm.SubscribeToFeed) {
						CreateNewFeedAtNode(FixUrl(openFeedForm.RssUrl), _treeView.Nodes[0]);
					} else {
						_tbRssUrl.Text = FixUrl(openFeedForm.RssUrl);
						LoadRssFromRssUrlTextBox();
					}
				}
			}
		}

		private void miSubscribeToCurrentFeed_Click(object sender, System.EventArgs e)
		{
			// A null Tag marks a feed that is being viewed but is not yet subscribed.
			if(_currentFeedNode != null && _currentFeedNode.Tag == null) {
				// add the feed to the cache
				RssFeedsCategory rootCategory = _appSettings.SubscribedFeeds;
				rootCategory.Feeds.Insert(0, _currentFeedNode);
				_currentFeedNode.ParentCategory = rootCategory;

				// add a node corresponding to rssFeed
				TreeNode tn = new TreeNode();
				tn.Tag = _currentFeedNode;
				// The feed and the tree node reference each other through their Tag fields.
				_currentFeedNode.Tag = tn;
				tn.ImageIndex = 5;
				tn.SelectedImageIndex = 5;
				
				// make it the first item
                _treeView.Nodes[0].Nodes.Insert(0, tn);

				// display the properties for the new node
				_treeView.SelectedNode = tn;

                // update text and properties grid
                UpdateTreeNodeText(tn, true, false);
				UpdateNodePropertiesGrid();

				// set focus to tree view to remind them to set the properties
				_treeView.Focus();

				_appSettings.SubscriptionsNeedSave();
				_appSettings.SaveSubscriptions();
			}
		}

		/// <summary>
		/// Hooks the DWebBrowserEvents event sink when we are fully loaded
		/// </summary>
		public void HookDWebBrowserEvents() {
			UCOMIConnectionPointContainer cpc = (UCOMIConnectionPointContainer)_webBrowser.GetOcx();
			Guid iidEvent = typeof(DWebBrowserEvents).GUID;
			// The connection point and cookie are kept in fields, so the sink can be identified
			// later.
			cpc.FindConnectionPoint(ref iidEvent, out _connectionPoint);
			_connectionPoint.Advise(this, out _connectionCookie);
		}

		private void hilightSearchWords() {
			// if filter is on, hilight words
			string[] filterWords = RssItem.Filter.FilterWords;
			if(filterWords.Length > 0) {
				IHTMLDocument2 doc = (IHTMLDocument2)_webBrowser.Document;
				if(doc != null) {
					IHTMLWindow2 win = doc.parentWindow;

					StringBuilder sb = new StringBuilder(HILIGHT_JAVASCRIPT);
					foreach(string filterWord in filterWords) {
						if(filterWord.Length > 0)
							sb.Append("hilite(bodytag, '" + filterWord.Replace("\\", "\\\\").Replace("'", "\\'") + "');\n");
					}
					win.execScript(sb.ToString(), "JavaScript");
				}
			}
		}

		//
		// DWebBrowser events
		//
		public void BeforeNavigate(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel) {
			_logger.Debug("Navigating to " + url + (_navigateInternally ? " internally" : " externally"));

			// internal navigation only applies to a single navigation, so reset it here
			bool bOpenLinksInExternalBrowser =
				!_navigateInternally && _appSettings.OpenLinksInExternalBrowser;
			// _navigateInternally covers exactly one navigation, so it is cleared here whichever
			// way the link opens.
			_navigateInternally = false;

			if(bOpenLinksInExternalBrowser) {
				// Open URL externally
				OpenUrlInSeparateWindow(url);
				// Cancelling stops the embedded browser once the URL has been handed to an
				// external window.
				cancel = true;
			}
		}

		//
		// DWebBrowser events
		//
		public void PropertyChange(string property) {
		}

		//
		// DWebBrowser events
		//
		public void NavigateComplete(string url) {
			_logger.Debug("WebBrowserEvent-NavigateComplete " + url);
		}

		public void WindowActivate() {
		}
		public void FrameBeforeNavigate(string url, int flags,
			string targetFrameName, ref object PostData, string Headers,
			ref bool cancel) {
		}
	}
}
