/*
 * Implements the row commands that change items in place (lock, flag, delete), the browser pane,
 * the address box and the response to tree selection. Item pages are built as HTML by
 * SetBrowserHtml(RssItem) and stored in _currentItemHtml, where the page server's thread reads
 * them. The browser is then sent to PageServer.REQUEST_URL, so what appears is whatever that field
 * holds. Selecting a tree node sets _currentFeedNode, fills the list through RefreshListView, and
 * fills the property grid. A feed opened by address lives only in _currentFeedNode and is disposed
 * when another node replaces it. Deleting rows removes them at once and then moves focus as the
 * GoOnDelete setting says.
 */
using System;
using System.Xml.Xsl; 
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Forms.Design;

// 3d-party dlls
using Pritatia.Components;
using ICSharpCode.SharpZipLib.Zip; 
using log4net;
using SHDocVw;

// application imports
using SharpReader.Settings;
using SharpReader.Util;
using SharpReader.Model;
using SharpReader.Blogsphere;
using SharpReader.Subscriptionserver;
using System.Collections.Generic;

namespace SharpReader.UI
{
	public partial class SharpReaderForm : System.Windows.Forms.Form, IMessageFilter, DWebBrowserEvents
	{
		/// <summary>
		/// The new state is the inverse of the first selected item's lock and is applied to every
		/// selected item. If the first is locked and the second is not, both end up unlocked.
		/// </summary>
		private void miLockItem_Click(object sender, System.EventArgs e)
		{
			RssItem item = getFirstSelectedRssItem();
			if (item == null) return;
			bool itemIsLocked = !item.IsLocked;
			
			// Update Items
			foreach (ListViewItem lvItem in _listView.SelectedItems)
			{
				RssItem rssItem = lvItem.Tag as RssItem;
				if (rssItem != null)
				{
					rssItem.IsLocked = itemIsLocked;
					rssItem.GetFeed().NeedsContentSave();
					// Swaps the row image between its locked and unlocked form.
					UpdateLockIcon(lvItem);
				}
			}
		}

		/// <summary> Checks the flag menu-items of all selected items </summary>
		private void miFlag_Popup(object sender, System.EventArgs e)
		{
			// First, uncheck all menu-items
			_miFlag0.Checked = _miFlag1.Checked = _miFlag2.Checked = _miFlag3.Checked = _miFlag4.Checked
				= _miFlag5.Checked = _miFlag6.Checked = _miFlag7.Checked = _miFlag8.Checked= _miFlag9.Checked = false;

			// Update Items
			foreach (ListViewItem lvItem in _listView.SelectedItems)
			{
				// Checks one entry for each distinct flag among the selected items; items flagged
				// 2 and 5, for example, check both entries. Unflagged items (-1) check none.
				RssItem rssItem = lvItem.Tag as RssItem;
				if (rssItem != null)
				{
					switch(rssItem.Flag)
					{
						case 0:
							_miFlag0.Checked = true;
							break;
						case 1:
							_miFlag1.Checked = true;
							break;
						case 2:
							_miFlag2.Checked = true;
							break;
						case 3:
							_miFlag3.Checked = true;
							break;
						case 4:
							_miFlag4.Checked = true;
							break;
						case 5:
							_miFlag5.Checked = true;
							break;
						case 6:
							_miFlag6.Checked = true;
							break;
						case 7:
							_miFlag7.Checked = true;
							break;
						case 8:
							_miFlag8.Checked= true;
							break;
						case 9:
							_miFlag9.Checked = true;
							break;
						default:
							break;
					}

				}
			}
		}

		/// <summary>
		/// One handler serves all ten flag entries and reads the chosen flag from the clicked
		/// entry's text; int.Parse throws if that text is not a number.
		/// </summary>
		private void miFlag0thru9_Click(object sender, System.EventArgs e)
		{
			// What flag did the user choose?
			MenuItem miFlag = sender as MenuItem;
			if (miFlag == null) return;
			int newFlag = int.Parse(miFlag.Text);

			// Update Items
			foreach (ListViewItem lvItem in _listView.SelectedItems)
			{
				RssItem rssItem = lvItem.Tag as RssItem;
				if (rssItem != null)
				{
					// Applies per item: with flag 3 chosen, items already flagged 3 are cleared
					// and every other selected item gets 3.
					if (rssItem.Flag == newFlag)
						// Toggle off...
						rssItem.Flag = -1;
					else
						rssItem.Flag = newFlag;

					showFlag(lvItem, rssItem);
					rssItem.GetFeed().NeedsContentSave();
				}
			}
		}

		/// <summary>
		/// Sets the flag cell's text and background from the tables indexed by Flag + 1, always
		/// with white text. Flag -1 gives an empty cell in the window colour. The row must have at
		/// least five cells.
		/// </summary>
		private void showFlag(ListViewItem lvItem, RssItem rssItem)
		{
			int flagIndex = rssItem.Flag + 1;
			lvItem.SubItems[4].Text = flagText[flagIndex];
			lvItem.SubItems[4].BackColor = flagBgColor[flagIndex];
			lvItem.SubItems[4].ForeColor = Color.White;
		}

		/// <summary>
		/// Returns the first selected row whose Tag is an RssItem, skipping link rows, or null when
		/// there is none.
		/// </summary>
		private RssItem getFirstSelectedRssItem()
		{
			// Get first selected item
			foreach (ListViewItem lvItem in _listView.SelectedItems)
			{
				RssItem rssItem = lvItem.Tag as RssItem;
				if (rssItem != null)
					return rssItem;
			}
			return null;
		}

		/// <summary>
		/// Switches a row image between its unlocked and locked form: 10↔11, link 9↔12, 13↔14,
		/// 15↔16, and 3 or 4 → 8. Image 8 does not record read state, so unlocking recomputes 3 or
		/// 4. Any other index, 17 included, is left as it is, so calling this twice does no harm.
		/// </summary>
		private void UpdateLockIcon(ListViewItem selectedItem)
		{
			RssItem rssItem = selectedItem.Tag as RssItem;
			if (rssItem == null) return;

			if (rssItem.IsLocked)
				switch (selectedItem.ImageIndex)
				{
					case IMG_IDX_BLOGSPHERE_RESPONSE:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_RESPONSE_LOCKED;
						break;
					case 9:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_LINK_LOCKED;
						break;
					case IMG_IDX_BLOGSPHERE_SAME_LINK:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_SAME_LINK_LOCKED;
						break;
					case IMG_IDX_BLOGSPHERE_INDIRECT:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_INDIRECT_LOCKED;
						break;
					case 3:
					case 4:
						selectedItem.ImageIndex = 8;
						break;
					default:
						break;
				}
			else
				switch (selectedItem.ImageIndex)
				{
					case IMG_IDX_BLOGSPHERE_RESPONSE_LOCKED:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_RESPONSE;
						break;
					case IMG_IDX_BLOGSPHERE_LINK_LOCKED:
						selectedItem.ImageIndex = 9;
						break;
					case IMG_IDX_BLOGSPHERE_SAME_LINK_LOCKED:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_SAME_LINK;
						break;
					case IMG_IDX_BLOGSPHERE_INDIRECT_LOCKED:
						selectedItem.ImageIndex = IMG_IDX_BLOGSPHERE_INDIRECT;
						break;
					case 8:
						selectedItem.ImageIndex = (rssItem.IsRead && !rssItem.IsUpdated) ? 4 : 3;
						break;
					default:
						break;
				}
		}

		private void miDeleteItem_Click(object sender, System.EventArgs e)
		{
			DeleteSelectedItem(false);
		}

		/// <summary>
		/// Deletes the selected rows and then moves focus according to GoOnDelete. gotoUnreadItem
		/// only matters for Next and Previous; the unread modes always search. BeginUpdate and
		/// EndUpdate use the same deleteCount test, so they always pair up.
		/// </summary>
		private void DeleteSelectedItem(bool gotoUnreadItem)
		{
			int deleteCount = _listView.SelectedItems.Count;
			if (_listView.FocusedItem == null || deleteCount == 0) return;
			if (deleteCount > 1) _listView.BeginUpdate();
            	
			try
			{
				// True when the focused row is the last one. It is recomputed when the focused row
				// itself is removed, and decides how the Previous modes move.
				bool doGoToUnreadItem = _listView.FocusedItem.Index == _listView.Items.Count-1;
				RssItem item = _listView.FocusedItem.Tag as RssItem;
				// Returning here still runs the finally block, which restores the list and the
				// focus.
				if (item == null) return;

				// update Items in listview
				foreach (ListViewItem lvItem in _listView.SelectedItems)
				{
					RssItem rssItem = lvItem.Tag as RssItem;
					if (rssItem != null)
					{
						// If there's more than one selected item, don't prompt to delete locked items ...
						if (rssItem.IsLocked)
						{
							// A single locked item asks for confirmation and is unlocked on Yes.
							// When several rows are selected, locked ones are skipped without
							// asking.
							if(deleteCount == 1 && MessageBox.Show("This item is locked.\nAre you sure you want to delete it?","SharpReader", 
								MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes)
							{
								// reset flag, if yes
								rssItem.IsLocked = false;
							}
							else
							{
								continue;
							}
						}

						// Runs before removal, while the row still has its place in the list.
						CollapseListViewItem(lvItem);
						if (lvItem == _listView.FocusedItem)
							doGoToUnreadItem = _listView.FocusedItem.Index == _listView.Items.Count-1;
						// The parent has to be found before the row is removed, since the lookup
						// depends on the row's position.
						ListViewItem parentItem = FindParentListViewItem(lvItem);
						rssItem.IsDeleted = true;
						RssFeed feed = rssItem.GetFeed();
						feed.NeedsContentSave();
						lvItem.Remove();
						TreeNode t = feed.Tag as TreeNode;
						if(t != null)
						{
							UpdateTreeNodeText(t, true, false);
						}

						// The parent keeps its child marker only if the row right after it is
						// indented deeper. For example, parent at indent 0 and next row at 1 keeps
						// it; next row at 0, or no next row, clears it.
						if (parentItem != null)
						{
							int currIndent = Win32API.GetListViewItemIndent(_listView, parentItem.Index);
							int currItemIndex = parentItem.Index;
							bool nextIndentIsHigher;
							if (_listView.Items.Count > currItemIndex+1)
							{
								int indentOfNext = Win32API.GetListViewItemIndent(_listView, parentItem.Index+1);
								nextIndentIsHigher = indentOfNext > currIndent;
							}
							else
							{
								nextIndentIsHigher = false;
							}

							if (!nextIndentIsHigher)
								parentItem.StateImageIndex = -1;
						}
					}
				}
				// The originally focused item may have survived, for example a declined locked
				// one; then focus is not moved.
				if (item.IsDeleted)
				{
					// After the removal the list has already focused some other row, and its item
					// decides whether an unread search is needed.
					RssItem nextItem = _listView.FocusedItem == null ? null : _listView.FocusedItem.Tag as RssItem;
					switch (_appSettings.GoOnDelete)
					{
						case MoveType.Next:
							// Next moves only when asked to and only if the newly focused item is
							// not already unread.
							if (gotoUnreadItem)
							{
                                if (nextItem == null || !nextItem.IsUnreadOrUpdated)
									GotoUnreadItem(true);
							}
							break;

						case MoveType.Previous:
							if (gotoUnreadItem)
							{
                                if (nextItem == null || !nextItem.IsUnreadOrUpdated || !doGoToUnreadItem)
									GotoUnreadItem(false);
							}
							else
							{
								// SendKeys acts on whichever control has keyboard focus. The Up
								// key is not sent from the first row or when the deleted row was
								// the last one.
								if (_listView.FocusedItem != null)
									if (_listView.FocusedItem.Index > 0)
										if (!doGoToUnreadItem)
											SendKeys.Send("{Up}");
							}
							break;

						case MoveType.NextUnread:
							if (nextItem == null || !nextItem.IsUnreadOrUpdated)
								GotoUnreadItem(true);
							break;

						case MoveType.PreviousUnread:
							// PreviousUnread searches backwards unless the deleted row was last
							// and the newly focused item is already unread.
							if (!doGoToUnreadItem || 
								nextItem == null || !nextItem.IsUnreadOrUpdated)
								GotoUnreadItem(false);
							break;
					}
					if (_listView.FocusedItem != null) _listView.FocusedItem.Selected = true;
				}
			}
			finally
			{
				// After removals the list can be scrolled past every row, leaving TopItem null;
				// scrolling to the last row brings rows back into view.
				if (deleteCount > 1) _listView.EndUpdate();

				// make sure at least one item is visible
				if (_listView.TopItem == null && _listView.Items.Count > 0)
				{
					_listView.EnsureVisible(_listView.Items.Count-1);
				}

				// Whatever the outcome, the focused row ends up selected and in view.
				if (_listView.FocusedItem != null)
				{
					_listView.FocusedItem.Selected = true;
					_listView.EnsureVisible(_listView.FocusedItem.Index);
				}
			}
		}

		private void miOpenInSeparateWindow_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem lvItem in _listView.SelectedItems)
			{
				ILinkable linkable = lvItem.Tag as ILinkable;
                if (linkable != null) OpenUrlInSeparateWindow(linkable.Link);
			}
		}

		private void OpenUrlInSeparateWindow(string url)
		{
			if (url == null) return;
			string lowerUrl = url.ToLower();
            if (lowerUrl.StartsWith("http://") || lowerUrl.StartsWith("https://") || lowerUrl.StartsWith("ftp://"))
            {
                if (lowerUrl != PageServer.REQUEST_URL)
                {
                    _logger.Debug("Opening \"" + url + "\" in an external browser");
                    // If that handler is the default, the embedded browser opens the address with
                    // target "_blank"; otherwise the shell opens it with the default handler.
                    if (internetExplorerIsDefaultBrowser())
                    {
                        object missing = null;
                        object targetFrame = "_blank";
                        object urlArg = url;
                        // Set before Navigate2, which takes every argument as an object by
                        // reference.
                        _popupAllowed = true;
                        _webBrowser.Navigate2( ref urlArg, ref missing, ref targetFrame, ref missing, ref missing );
                    }
                    else
                    {
                        ShellOpener.Open(url);
                    }
                }
            }
		}
		
		private void miUnsubscribeFeed_Click(object sender, System.EventArgs e)
		{
			TreeNode t = _treeView.SelectedNode;
			if (t != null)
			{
				TreeNode parent = t.Parent;
				// Root nodes have no parent and cannot be unsubscribed.
				if (parent != null)
				{
					RssFeedNode node = (RssFeedNode)t.Tag;
					if (MessageBox.Show("Are you sure you want to unsubscribe from \"" + node.Name + "\"?","SharpReader", 
						MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes)
					{
						// The model node goes first, then the tree node; the parent's text is
						// refreshed and the subscription list marked for saving.
						node.Remove();
						t.Remove();
						UpdateTreeNodeText(parent, true, false);
						_appSettings.SubscriptionsNeedSave();
					}
				}
			}
		}	

		private void miRenameFeed_Click(object sender, System.EventArgs e)
		{
			RenameSelectedFeedNode();
		}

		private void RenameSelectedFeedNode()
		{
			TreeNode treeNode = _treeView.SelectedNode;
			if (treeNode != null)
			{
				// The edit box starts from the node's plain Name, not from the text currently
				// shown.
				treeNode.Text = ((RssFeedNode)treeNode.Tag).Name;
				// BeginEdit only works while LabelEdit is on.
				_treeView.LabelEdit = true;
				treeNode.BeginEdit();
			}
		}

		private void miAddCategory_Click(object sender, System.EventArgs e)
		{
			// Find category to add category to. ignore otherwise.
			TreeNode parentNode = _treeView.SelectedNode;
			if (parentNode != null && parentNode.Tag is RssFeedsCategory)
			{
				// Only a category can receive a new category. The node is inserted first, with
				// image 2 and no Tag, and renaming starts at once.
				TreeNode t = new TreeNode("New Category",2,2);
				parentNode.Nodes.Insert(0,t);
				parentNode.Expand();
				_treeView.SelectedNode = t;
				parentNode.TreeView.LabelEdit = true;
				t.BeginEdit();
			}
		}

		//-------------------------------------------------------------
		// *** Mini-browser handling 
		//-------------------------------------------------------------
		/// <summary>
		/// Clears the mini-browser, unless it shows a page other than
		/// our own generated feed-item page
		/// </summary>
		private void ClearBrowserPanel()
		{
			if(_lockBrowser) return;

			// The same lock guards navigation in OpenUrlInMiniBrowser. Taking it again there from
			// this thread is allowed because Monitor locks are re-entrant.
			lock(_webBrowser)
			{
				string currentUrl = _webBrowser.LocationURL;
				// Only a blank pane or the generated item page is cleared, so a web page the user
				// opened stays.
				if (currentUrl.Length == 0 || currentUrl == PageServer.REQUEST_URL)
                    OpenUrlInMiniBrowser("about:blank");
			}
		}
       
        /// <summary>
        /// opens the url in the SharpReader mini browser
        /// </summary>
        /// <param name="url">the url</param>
        private void OpenUrlInMiniBrowser(string url)
        {
			int status;
			// Only http addresses other than the generated page are checked; https and about:blank
			// go straight through. The offline notice is itself shown through REQUEST_URL, so it
			// passes this test.
			if (url.StartsWith("http://") && url != PageServer.REQUEST_URL)
			{
				// allow loading of local files even when not connected to the internet
				if(!Win32API.InternetGetConnectedState(out status, 0))
				{
					string html = "<html><body><br><center><font color='red'>unable to connect to " + 
						url + "<br />No Internet connection found.";
					SetBrowserHtml(html);
					return;
				}
			}
			
			lock(_webBrowser)
			{
				_logger.Debug("OpenUrlInMiniBrowser() " + url);
				// Set before Navigate so the navigation can be recognised as the form's own.
				_navigateInternally = true;
				object o = null;
                _webBrowser.Navigate(url, ref o, ref o, ref o, ref o);
			}
        }

		/// <summary>
		/// Opens a generated HTML page in the browser control. Stuffs the
		/// html into a virtual file, then navigates the browser to the
		/// page, which is anchored.
		/// </summary>
		/// <param name="rssItem"></param>
		private void SetBrowserHtml(RssItem rssItem)
		{
			if(_lockBrowser) return;

			// Should we open direct link in the mini browser and not generate an HTML page?
			AutoOpenLinkEnum openLink = rssItem.GetFeed().GetActualAutoOpenLinks();
			// With Always, or with IfNoDescriptionPresent and an empty description, the item's
			// link opens directly instead of a generated page. For example,
			// IfNoDescriptionPresent, description "" and a non-empty link opens the link.
			if (rssItem.Link.Length > 0
				&& (openLink == AutoOpenLinkEnum.Always
				|| (openLink == AutoOpenLinkEnum.IfNoDescriptionPresent && rssItem.Description.Length == 0)))
			{
				OpenUrlInMiniBrowser(rssItem.Link);
				return;
			}

            StringBuilder st = new StringBuilder();
            st.Append("<html>\r\n");
            st.Append("\t<head>\r\n");
            st.Append("\t\t<style type=\"text/css\">\r\n");
            st.Append("\t\t\tbody {font-family:Verdana,Sans-serif; font-size:10pt; margin:0; padding:0; background:#fff; color:#000}\r\n");
			st.Append("\t\t\ttd,form {font-family:Verdana,Sans-serif; font-size:10pt;}\r\n");
            st.Append("\t\t\tA {color:#66c; text-decoration: none;}\r\n");
            st.Append("\t\t\tA.black {color:#000; text-decoration: none;}\r\n");
            st.Append("\t\t\tA:hover, A:active {text-decoration: underline;}\r\n");
			
			// only links with RSS/ATOM are allowed..
			if (rssItem.Source != null) 
				st.Append("\t\t\t.rssButton {border:1px solid;\r\n" +
					"                border-color:#ffc8a4 #7d3302 #3f1a01 #ff9a57;\r\n" +
					"                padding:0px 3px 0px 3px;\r\n" +
					"                font:bold 10px verdana,sans-serif; \r\n" +
					"                color:#FFFFFF; background-color:#ff6600;\r\n" +
					"                text-decoration:none;\r\n" +
					"                margin:1px;\r\n" +
					"            }\r\n");			
            st.Append("\t\t</style>\r\n");

			// Add Base href (given by RSS or pageUrl)
			string pageUrl =  rssItem.GetFeed().Contents.WebPageUrl;
			string basehref = rssItem.XmlBase.Length > 0 ? rssItem.XmlBase : pageUrl;
			if (basehref != null && basehref.Length > 0)
			{
				st.Append("\t\t<base href=\"");
				st.Append(basehref);
				st.Append("\">\r\n");
			}
			
			
            st.Append("\t</head>\r\n");
            st.Append("\t<body>\r\n");
            st.Append("\t\t<table width=\"100%\" bgcolor=\"#cccccc\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">\r\n");
            st.Append("\t\t\t<tr><td>\r\n");

					// Show Image if ..
					FeedImage image = rssItem.GetFeed().Contents.Image;
				// The image is shown only with a non-empty Url. The link wrapper and the width and
				// height attributes appear only when those values are not null.
				if(image != null && image.Url != null)
				{
					if (image.Url.Length > 0)
					{
						st.Append("\t\t\t\t");
						if(image.Link != null)
						{
							st.Append("<a href=\"");
							st.Append(image.Link);
							st.Append("\">\r\n");
						}
						st.Append("<img align=\"left\" border=\"0\" src=\"");
						st.Append(image.Url);
						st.Append("\" alt=\"");
						st.Append(image.Title);
						st.Append("\"");
						if(image.Width != null)
						{
							st.Append(" width=\"");
							st.Append(image.Width);
							st.Append("\"");
						}
						if(image.Height != null)
						{
							st.Append(" height=\"");
							st.Append(image.Height);
							st.Append("\"");
						}
						st.Append(">");
						if(image.Link != null)
							st.Append("</a>");

						st.Append("\r\n");
					}
				}				

				// Show Feed-title
				st.Append("\t\t\t\t&nbsp;");
				if(pageUrl != null && pageUrl.Length > 0)
				{
					st.Append("<a href=\"");
					st.Append(pageUrl);
					st.Append("\" class=\"black\">");
				}
				st.Append("<b>Feed: </b>");

				// The feed name passes through DeactivateTags, while title, author and description
				// are inserted as they are.
				st.Append(MLHelper.DeactivateTags(rssItem.GetFeed().Name));
				if(pageUrl != null && pageUrl.Length > 0)
					st.Append("</a>");

				st.Append("<br/>\r\n\t\t\t\t&nbsp;");
				
				// Show Title
				string link = rssItem.Link;
				if (link != null && link.Length > 0)
				{
					st.Append("<a href=\"");
					st.Append(link);
					st.Append("\" class=\"black\">");
				}
				st.Append("<b>Title: </b>");
				st.Append(rssItem.Title);
				if (link != null && link.Length > 0)
					st.Append("</a>");

			// The Source row and the rssButton style above it both depend on the item having a
			// Source.
			if (rssItem.Source != null)
			{
				// display link to xml
				st.Append("<br/>\r\n\t\t\t\t&nbsp;<b>Source: </b><a href=\"");
				st.Append(rssItem.Source.FeedUrl);
				st.Append("\" class=\"rssButton\" title=\"Drag this link to the Address-bar at top of SharpReader to open");
				st.Append(" this feed, or drag it into the subscriptions-pane on left to subscribe to the feed.\">XML</a> ");
				st.Append(rssItem.Source.Title);
			}

				st.Append("\r\n\t\t\t</td><td align=\"right\">\r\n");

				if (rssItem.Author.Length > 0)
				{
					st.Append("\t\t\t\t<b>Author: </b>");
					st.Append(rssItem.Author);
					st.Append("&nbsp;<br/>\r\n");
				}

                // -1 means the count is unknown. If the comment feed is loaded, the larger of the
                // two counts is used, deleted comments are subtracted, and read ones counted.
                // Example: count 3, comment feed of 5 with 1 deleted and 2 read gives 4 comments,
                // 2 unread.
                int noOfComments = rssItem.NumberOfComments;
                string unreadSince = "";

                if (noOfComments >= 0 && rssItem.CommentRss != null)
				{
                    int read = 0;
                    if (rssItem.CommentFeedContents != null)
					{
                        if (rssItem.CommentFeedContents.Items.Count > noOfComments)
                        {
                            noOfComments = rssItem.CommentFeedContents.Items.Count;
                        }
                        foreach (RssItem comment in rssItem.CommentFeedContents.Items)
                        {
                            if (comment.IsDeleted)
                            {
                                noOfComments--;
                                continue;
                            }
                            if (comment.IsRead)
                            {
                                read++;
                            }
                        }
                    }
                    int unread = noOfComments - read;
                    // The unread note appears only for a positive count that does not go below the
                    // read number.
                    if (noOfComments > 0 && unread >= 0)
					{
						unreadSince = ", " + unread + " unread";
					}
				}

                if (rssItem.CommentsUrl.Length > 0)
				{
					st.Append("\t\t\t\t<a href=\"");
					st.Append(rssItem.CommentsUrl);
					st.Append("\" class=\"black\">");
                    // An item no longer in its feed gets "+" after the number. The plural is used
                    // unless the count is exactly 1 and the item is still in the feed: "1
                    // Comment", "1+ Comments", "4 Comments". With count -1 the link just reads
                    // "Comments".
                    if (noOfComments != -1)
                    {
                        st.Append(noOfComments);
                        if (rssItem.StillInFeed)
                        {
                            st.Append(" ");
                        }
                        else
                        {
                            st.Append("+ ");
                        }
                    }
					st.Append("Comment");
                    if (noOfComments != 1 || !rssItem.StillInFeed)
                    {
                        st.Append("s");
                    }
					st.Append("</a>");
					st.Append(unreadSince);
					st.Append("&nbsp;\r\n");
				}
                else if (noOfComments >= 0)
				{
					// Without a comments address, a known count is shown as plain text rather than
					// a link.
					st.Append("\t\t\t\t");
					st.Append(noOfComments);
                    if (!rssItem.StillInFeed)
                    {
                        st.Append("+");
                    }
					st.Append(" Comment");
                    if (noOfComments != 1 || !rssItem.StillInFeed)
                    {
						st.Append("s");
                    }
					st.Append(unreadSince);
					st.Append("&nbsp;");
				}

				st.Append("\t\t\t</td></tr>\r\n");
				st.Append("\t\t\t<tr bgcolor=\"#666666\" height=\"1\"><td colspan=\"2\"></td></tr>\r\n");
            st.Append("\t\t</table>\r\n");

            st.Append("\t\t<table width=\"100%\" cellpadding=\"2\" cellspacing=\"2\" border=\"0\"><tr><td>\r\n\r\n");
            st.Append(rssItem.Description);
			// Show attachment
			if (rssItem.EnclosureURLs.Count > 0)
			{
				// Each enclosure address is shown as both the link text and its target.
				st.Append("\r\n<hr>\r\n");
				foreach(string s in rssItem.EnclosureURLs)
				{
					st.Append("<b>Enclosure: </b><a href='");
					st.Append(s);
					st.Append("'>");
					st.Append(s);
					st.Append("</a><br/>\r\n");
				}
			}

			st.Append("\r\n\r\n");
			st.Append("\t\t</td></tr></table>\r\n");
            st.Append("\t</body>\r\n");
			st.Append("</html>");

			// The replacement inserts an HTML comment after the colon of every "script" followed
			// by optional spaces and ':', in any case. "javascript:go()" becomes "javascript:<!--
			// #R script disabled -->go()".
			string html = st.ToString();
			// disable script-urls in the generated page
			html = Regex.Replace(html, @"script\s*:", @"script:<!-- #R script disabled -->", RegexOptions.IgnoreCase);
	        
			SetBrowserHtml(html);
		}

		/// <summary>
		/// Sets the mini-browser html, overriding the disabled script-workaround
		/// </summary>
		/// <param name="html"></param>
		private void SetBrowserHtml(string html)
		{
			if (_lockBrowser) return;

			protectLocalhost(true);
			
			// store html for access from native URLMONWrapper
			_currentItemHtml = html;

			// The field is written before navigating, so the request for the generated page finds
			// the new HTML.
			OpenUrlInMiniBrowser(PageServer.REQUEST_URL);
		}

		/// <summary>
		/// Gets the current HTML which we like to show in the mini-browser
		/// </summary>
		/// <returns></returns>
		private string GetCurrentItemHtml()
		{
			return _currentItemHtml;
		}


		private void tbRssUrl_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// Opens the URL in the textbox, on ENTER
		/// </summary>
		private void tbRssUrl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// The box shows the completed address before it is loaded.
				_tbRssUrl.Text = FixUrl(_tbRssUrl.Text);
				LoadRssFromRssUrlTextBox();
				e.Handled = false;
			}
		}

		/// <summary>
		/// Fixes the url, so we got a http:// in front
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private static string FixUrl(string url)
		{
			if (url.StartsWith("feed:"))
			{
				// feed:http://weblogs.asp.net/....
				url = url.Substring(5); // Remove "feed:"
				while(url.StartsWith("/")) // Remove additional slashes if any
					url = url.Substring(1);
			}

			if (url.IndexOf ( ":/" ) == -1 && url.Trim().Length > 0) 
			{
				if (url.IndexOf ( "." )== -1)
					return "http://www." + url + ".com";
				else
					return "http://" + url ;
			} 
			else
			{
				return url ;
			}
		}

		private void LoadRssFromRssUrlTextBox()
		{
			// Blank input does nothing. The trimmed address is added to the autocomplete history
			// first.
			string url = _tbRssUrl.Text.Trim();
			if (url.Length == 0) return;

			((DropdownStringSource)_formManager.GetStringSource(_tbRssUrl)).AddString(url);

			// An address already subscribed selects that feed in the tree and refreshes it instead
			// of creating a new feed.
			RssFeedNode feedNode = _appSettings.SubscribedFeeds.FindFeedByUrl(url);
			if (feedNode != null)
			{
				_treeView.SelectedNode = (TreeNode) feedNode.Tag;
				_treeView.SelectedNode.EnsureVisible();
				feedNode.RefreshContents();
			}
			else
			{
				// Creating ad hoc feed and loading the feed
				_treeView.SelectedNode = null;
				// A new feed not placed in the tree keeps a null Tag, which is how later code
				// recognises and disposes it.
				_statusBarPanel1.Text = "Opening page " + url + "...";
				if (_currentFeedNode != null && _currentFeedNode.Tag == null)
				{
					// remove old temp feed from blogsphere as we're going to lose the reference to it
					BlogSphere.RemoveFeed((RssFeed)_currentFeedNode);
					_currentFeedNode.Dispose();
				}
				// Assigned only after the previous address-opened feed has been removed and
				// disposed, since its last reference is about to be dropped.
				_currentFeedNode = new RssFeed("", url);
				_currentFeedNode.RefreshMinutes = -1;
				_currentFeedNode.RefreshContents();
			}
		}

		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
				// A null node, or one without a Tag, empties the list, the title and the address
				// box, and leaves no current node.
				if (e.Node == null || e.Node.Tag == null)
				{
					_tbRssUrl.Text = "";
					_listView.Items.Clear();
					Text = "SharpReader";
					ClearBrowserPanel();
					if (_currentFeedNode != null && _currentFeedNode.Tag == null)
					{
						// remove old temp feed from blogsphere
						BlogSphere.RemoveFeed((RssFeed)_currentFeedNode);
						_currentFeedNode.Dispose();
					}
					_currentFeedNode = null;
				}
				else
				{
					RssFeedNode feedNode = (RssFeedNode) e.Node.Tag;
					// Only feeds have an address to show; categories leave the box empty.
					if (feedNode is RssFeed)
						_tbRssUrl.Text = ((RssFeed)feedNode).Url;
					else
						_tbRssUrl.Text = "";

					if (_currentFeedNode != null && _currentFeedNode.Tag == null)
					{
						// remove old temp feed from blogsphere
						BlogSphere.RemoveFeed((RssFeed)_currentFeedNode);
						_currentFeedNode.Dispose();
					}
					_currentFeedNode = feedNode;
					
					// Set subscription to allready subscribed
					_btSubscribe.Enabled = false;
					// A feed selected in the tree is already subscribed, so both subscribe
					// commands are disabled.
					_miSubscribeToCurrentFeed.Enabled = false;

					RefreshListView(feedNode, false);
				}

				// Runs on every branch, so the grid always matches _currentFeedNode.
				UpdateNodePropertiesGrid();
		}

		private void UpdateNodePropertiesGrid()
		{
			// With no current node the grid is emptied and disabled. An unknown node type throws.
			if (_currentFeedNode == null)
			{
				_nodeProperties.SelectedObject = null;
				_nodeProperties.Enabled = false;
			}
			else
			{
				RssFeedsCategory cat = _currentFeedNode as RssFeedsCategory;
				if (cat != null)
					_nodeProperties.SelectedObject = new CategoryProperties(cat, this, true);
				else
				{
					RssFeed feed = _currentFeedNode as RssFeed;
					if (feed != null)
						_nodeProperties.SelectedObject = new FeedProperties(feed, this);
					else
						throw new Exception("Unknown feedNode-type: " + _currentFeedNode.GetType().ToString());
				}

				// Defaults are set after the grid object is chosen, and they describe
				// _currentFeedNode.
				SetNodePropertiesDefaultValues(_currentFeedNode);
				_nodeProperties.Enabled = true;
			}
		}

		public void SetNodePropertiesDefaultValues(RssFeedNode feedNode)
		{
			// The converters' DefaultValue fields are static, so they hold the values for
			// whichever node was passed last. Top-level nodes get fixed defaults; others take the
			// effective values of their parent category.
			if (feedNode.ParentCategory == null)
			{
                MaxAgeTypeConverter.DefaultValue = 0;
                RefreshRateTypeConverter.DefaultValue = 0;
                MaxItemsTypeConverter.DefaultValue = 0;
				PurgeUnreadItemsTypeConverter.DefaultValue = false;
				AlertNewItemsTypeConverter.DefaultValue = true;
				AutoOpenLinkTypeConverter.DefaultValue = AutoOpenLinkEnum.IfNoDescriptionPresent;
			}
			else
			{
                MaxAgeTypeConverter.DefaultValue = feedNode.ParentCategory.GetActualPurgeMaxDays();
                RefreshRateTypeConverter.DefaultValue = feedNode.ParentCategory.GetActualRefreshMinutes();
                MaxItemsTypeConverter.DefaultValue = feedNode.ParentCategory.GetActualPurgeMaxItems();
                PurgeUnreadItemsTypeConverter.DefaultValue = feedNode.ParentCategory.GetActualPurgeUnreadItems();
				AlertNewItemsTypeConverter.DefaultValue = feedNode.ParentCategory.GetActualAlertNewItems();
				AutoOpenLinkTypeConverter.DefaultValue = feedNode.ParentCategory.GetActualAutoOpenLinks();
			}
		}

		/// <summary>
		/// Fills the listview with the items of the given feed or category
		/// </summary>
		private void RefreshListView(RssFeedNode feedNode, bool keepFocusedItemEvenIfNotInFilter)
		{
			_logger.Debug("@@@ REFRESH LISTVIEW " + feedNode.Name);
			_delayedRefreshCategory = null;

			// A category shows its own name as the window title, and a feed shows its content
			// title with entities resolved.
			bool isCategory = !(feedNode is RssFeed);
			if (isCategory)
				Text = feedNode.Name + " - SharpReader";
			else
				Text = MLHelper.ResolveHtmlEntities(((RssFeed)feedNode).Contents.Title) + " - SharpReader";

			// remember the focused item, so it can be focused again after the refresh
			RssItem focusedRssItem = null;
			// Focus is restored by matching PubDate and Link rather than by reference, so a newly
			// built row for the same item gets the focus back.
			if (_listView.FocusedItem != null)
				focusedRssItem = _listView.FocusedItem.Tag as RssItem;

			IList items = feedNode.GetItems();
			ArrayList lvItemList = new ArrayList(items.Count);
			ListViewItem newFocusedItem = null;
			foreach (RssItem rssItem in items)
			{
				try
				{
					// The focused item is kept even when outside the filter, but only when the
					// caller asks (sorting does).
					if (rssItem.InFilter() || (keepFocusedItemEvenIfNotInFilter && rssItem == focusedRssItem))
					{
						ListViewItem lvItem = CreateListViewItem(rssItem, isCategory, -1, BlogSphere.EMPTY_LIST);
						lvItemList.Add(lvItem);
						if (focusedRssItem != null && rssItem.PubDate == focusedRssItem.PubDate && rssItem.Link == focusedRssItem.Link)
							newFocusedItem = lvItem;
					}
				}
				catch (Exception ex)
				{
					// A failing item is logged to the debug output and skipped, so the rest of the
					// list still appears.
					Debug.WriteLine("Creating " + rssItem.Title);
					Debug.WriteLine(ex.ToString());
				}
			}
			ListViewItem[] lvItems = (ListViewItem[]) lvItemList.ToArray(typeof(ListViewItem));

			// While the rows are cleared and re-added, browser updates are switched off and the
			// list does not repaint.
			_lockBrowser = true;
			_listView.BeginUpdate();
			try
			{
				_listView.Items.Clear();
				_listView.Items.AddRange(lvItems);
				// The sorter is attached only for this Sort and then removed, so later insertions
				// do not re-sort the list.
				if (_listViewItemSorter != null)
				{
					_listView.ListViewItemSorter = _listViewItemSorter;
					_listView.Sort();
					_listView.ListViewItemSorter = null;
				}

				if (newFocusedItem != null)
				{
					newFocusedItem.Focused = true;
					newFocusedItem.Selected = true;
				}
			}
			finally
			{
				_listView.EndUpdate();
				_lockBrowser = false;

				// If the previously focused item is gone, its page is cleared from the pane. If
				// nothing was focused before, the pane stays as it is.
				if (newFocusedItem == null)
				{
					if (focusedRssItem != null)
						ClearBrowserPanel();
				}
				else
				{
					newFocusedItem.EnsureVisible();
				}

				// restart a pending category refresh
				if (_tmrDelayedCategoryRefresh.Enabled)
				{
					// A pending delayed category refresh is pushed back by a full interval.
					_tmrDelayedCategoryRefresh.Stop();
					_tmrDelayedCategoryRefresh.Start();
				}
			}
			_logger.Debug("@@@ COMPLETED REFRESH LISTVIEW " + feedNode.Name);
		}

		public ListViewItem CreateListViewItemForLink(AHref link)
		{
            // Tags are removed, entities resolved and the result trimmed. Empty text falls back to
            // the link address.
            string text = MLHelper.ResolveHtmlEntities(MLHelper.RemoveTags(link.Text)).Trim();
            if (text.Length == 0) text = link.Link;
			// Image 9 is the link image, which UpdateLockIcon pairs with its locked form 12.
			ListViewItem lvItem = new ListViewItem(text, 9);
            lvItem.Tag = link;
            // Each link row gets a new italic font based on the unread font, and state image 0.
            setListviewItemFont(lvItem, new Font(_appSettings.UnreadFont, FontStyle.Italic));
            lvItem.ForeColor = Color.Blue;
            lvItem.StateImageIndex = 0;
            return lvItem;
		}
	}
}
