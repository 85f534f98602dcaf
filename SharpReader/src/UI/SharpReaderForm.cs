/*
 * Builds the reader window's toolbar, feed tree, item list, embedded browser, filter box, menus,
 * tray icon and timers, and connects their events to the form's handler methods.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using SHDocVw;
using log4net;
using SharpReader.Util;
using Pritatia.Components;
using Timer = System.Windows.Forms.Timer;


namespace SharpReader.UI {
	public partial class SharpReaderForm : System.Windows.Forms.Form, IMessageFilter, DWebBrowserEvents {
		/// <summary>
		/// Layout stays suspended until every control is added, so docking resolves once, following
		/// the order of the Controls.Add calls.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SharpReaderForm));
			this._listView = new System.Windows.Forms.ListView();
			this._chTitle = new System.Windows.Forms.ColumnHeader();
			this._chDate = new System.Windows.Forms.ColumnHeader();
			this._chAuthor = new System.Windows.Forms.ColumnHeader();
			this._chSubject = new System.Windows.Forms.ColumnHeader();
			this._chFlag = new System.Windows.Forms.ColumnHeader();
			this._listViewPopupMenu = new System.Windows.Forms.ContextMenu();
			this._miMarkRead = new System.Windows.Forms.MenuItem();
			this._miMarkUnread = new System.Windows.Forms.MenuItem();
			this._miLockItem = new System.Windows.Forms.MenuItem();
			this._miFlag = new System.Windows.Forms.MenuItem();
			this._miFlag0 = new System.Windows.Forms.MenuItem();
			this._miFlag1 = new System.Windows.Forms.MenuItem();
			this._miFlag2 = new System.Windows.Forms.MenuItem();
			this._miFlag3 = new System.Windows.Forms.MenuItem();
			this._miFlag4 = new System.Windows.Forms.MenuItem();
			this._miFlag5 = new System.Windows.Forms.MenuItem();
			this._miFlag6 = new System.Windows.Forms.MenuItem();
			this._miFlag7 = new System.Windows.Forms.MenuItem();
			this._miFlag8 = new System.Windows.Forms.MenuItem();
			this._miFlag9 = new System.Windows.Forms.MenuItem();
			this._miSeparator8 = new System.Windows.Forms.MenuItem();
			this._miDeleteItem = new System.Windows.Forms.MenuItem();
			this._miSeparator9 = new System.Windows.Forms.MenuItem();
			this._miOpenInSeparateWindow = new System.Windows.Forms.MenuItem();
			this._miCopyLinkToClipboard = new System.Windows.Forms.MenuItem();
			this._miSendAsEmail = new System.Windows.Forms.MenuItem();
			this._miSeparator3 = new System.Windows.Forms.MenuItem();
			this._miItemLinkCosmos = new System.Windows.Forms.MenuItem();
			this._miSeparator10 = new System.Windows.Forms.MenuItem();
			this._miMarkAllRead = new System.Windows.Forms.MenuItem();
			this._miMarkAllUnread = new System.Windows.Forms.MenuItem();
			this._miDeleteAll = new System.Windows.Forms.MenuItem();
			this._miSelectAll = new System.Windows.Forms.MenuItem();
			this._miSeparator4 = new System.Windows.Forms.MenuItem();
			this._miRemoveSortOrder = new System.Windows.Forms.MenuItem();
			this._miBlogThis = new System.Windows.Forms.MenuItem();
			this._imageList = new System.Windows.Forms.ImageList(this.components);
			this._treeListImages = new System.Windows.Forms.ImageList(this.components);
			this._statusBar = new System.Windows.Forms.StatusBar();
			this._statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this._statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this._treeViewPopupMenu = new System.Windows.Forms.ContextMenu();
			this._miRefresh = new System.Windows.Forms.MenuItem();
			this._miAddCategory = new System.Windows.Forms.MenuItem();
			this._miRenameFeed = new System.Windows.Forms.MenuItem();
			this._miUnsubscribeFeed = new System.Windows.Forms.MenuItem();
			this._miCopyFeedLinkToClipboard = new System.Windows.Forms.MenuItem();
			this._miSeparator1 = new System.Windows.Forms.MenuItem();
			this._miFeedLinkCosmos = new System.Windows.Forms.MenuItem();
			this._miSeparator11 = new System.Windows.Forms.MenuItem();
			this._miMarkAllItemsRead = new System.Windows.Forms.MenuItem();
			this._miMarkAllItemsUnread = new System.Windows.Forms.MenuItem();
			this._miDeleteAllItems = new System.Windows.Forms.MenuItem();
			this._miSeparator2 = new System.Windows.Forms.MenuItem();
			this._miSortByName = new System.Windows.Forms.MenuItem();
			this._miSeparator12 = new System.Windows.Forms.MenuItem();
			this._miFeedProperties = new System.Windows.Forms.MenuItem();
			this._verticalSplitter = new System.Windows.Forms.Splitter();
			this._horizontalSplitter = new System.Windows.Forms.Splitter();
			this._webBrowser = new AxSHDocVw.AxWebBrowser();
			this._systemTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this._systemTrayPopupMenu = new System.Windows.Forms.ContextMenu();
			this._miOpenSharpReader = new System.Windows.Forms.MenuItem();
			this._miRefreshAll = new System.Windows.Forms.MenuItem();
			this._miSeparator0 = new System.Windows.Forms.MenuItem();
			this._miExit2 = new System.Windows.Forms.MenuItem();
			this._mainMenu = new System.Windows.Forms.MainMenu();
			this._miFile = new System.Windows.Forms.MenuItem();
			this._miOpenRssFeed = new System.Windows.Forms.MenuItem();
			this._miSubscribeToCurrentFeed = new System.Windows.Forms.MenuItem();
			this._miSeparator7 = new System.Windows.Forms.MenuItem();
			this._miExportSubscriptions = new System.Windows.Forms.MenuItem();
			this._miImportSubscriptions = new System.Windows.Forms.MenuItem();
			this._miSeparator6 = new System.Windows.Forms.MenuItem();
			this._miExit = new System.Windows.Forms.MenuItem();
			this._miTools = new System.Windows.Forms.MenuItem();
			this._miFilter = new System.Windows.Forms.MenuItem();
			this._miFeedProperties2 = new System.Windows.Forms.MenuItem();
			this._miSeparator13 = new System.Windows.Forms.MenuItem();
			this._miLayout = new System.Windows.Forms.MenuItem();
			this._miLayoutLandscape = new System.Windows.Forms.MenuItem();
			this._miLayoutPortrait = new System.Windows.Forms.MenuItem();
			this._miLayoutWidescreen = new System.Windows.Forms.MenuItem();
			this._miOptions = new System.Windows.Forms.MenuItem();
			this._miHelp = new System.Windows.Forms.MenuItem();
			this._miIntroduction = new System.Windows.Forms.MenuItem();
			this._miFAQ = new System.Windows.Forms.MenuItem();
			this._miSharpReaderFeed = new System.Windows.Forms.MenuItem();
			this._miSeparator5 = new System.Windows.Forms.MenuItem();
			this._miAbout = new System.Windows.Forms.MenuItem();
			this._gbFilter = new System.Windows.Forms.GroupBox();
			this._btApplyFilter = new System.Windows.Forms.Button();
			this._cbLocked = new System.Windows.Forms.CheckBox();
			this._cbUnreadOnly = new System.Windows.Forms.CheckBox();
			this._tbFilter = new System.Windows.Forms.TextBox();
			this._cbFlag = new System.Windows.Forms.ComboBox();
			this._cbFilterAge = new System.Windows.Forms.ComboBox();
			this._lbAge = new System.Windows.Forms.Label();
			this._lbFilterText = new System.Windows.Forms.Label();
			this._lbFlag = new System.Windows.Forms.Label();
			this._tmrExpandTreeNode = new System.Windows.Forms.Timer(this.components);
			this._tmrMarkItemRead = new System.Windows.Forms.Timer(this.components);
			this._tmrDelayedCategoryRefresh = new System.Windows.Forms.Timer(this.components);
			this._treeViewToolTip = new System.Windows.Forms.ToolTip(this.components);
			this._saveSubscriptionsDialog = new System.Windows.Forms.SaveFileDialog();
			this._loadSubscriptionsDialog = new System.Windows.Forms.OpenFileDialog();
			this._tmrShowPage = new System.Windows.Forms.Timer(this.components);
			this._tmrUpdateTreenodeText = new System.Windows.Forms.Timer(this.components);
			this._tmrAutoSave = new System.Windows.Forms.Timer(this.components);
			this._leftPanel = new System.Windows.Forms.Panel();
			this._treeView = new Pritatia.Components.TreeViewPlus();
			this._leftHorizonalSplitter = new System.Windows.Forms.Splitter();
			this._gbFeedProperties = new System.Windows.Forms.GroupBox();
			this._nodeProperties = new System.Windows.Forms.PropertyGrid();
			this._pluginsPopupMenu = new System.Windows.Forms.ContextMenu();
			this._pnToolBar = new System.Windows.Forms.Panel();
			this._tbRssUrl = new System.Windows.Forms.TextBox();
			this._lbSearch = new System.Windows.Forms.Label();
			this._lbAddress = new System.Windows.Forms.Label();
			this._btSubscribe = new System.Windows.Forms.Button();
			this._tbSearch = new System.Windows.Forms.TextBox();
			this._pnSpacer = new System.Windows.Forms.Panel();
			this._btRefresh = new System.Windows.Forms.Button();
			this._browserProgress = new System.Windows.Forms.ProgressBar();
			this._tmrRemoveBrowserProgressBar = new System.Windows.Forms.Timer(this.components);
			this._formManager = new QuabeTro.Windows.Forms.AutoComplete.FormManager(this.components);
			((System.ComponentModel.ISupportInitialize)(this._statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._webBrowser)).BeginInit();
			this._gbFilter.SuspendLayout();
			this._leftPanel.SuspendLayout();
			this._gbFeedProperties.SuspendLayout();
			this._pnToolBar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._formManager)).BeginInit();
			this.SuspendLayout();
			this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this._chTitle,
																						this._chDate,
																						this._chAuthor,
																						this._chSubject,
																						this._chFlag});
			this._listView.ContextMenu = this._listViewPopupMenu;
			this._listView.Dock = System.Windows.Forms.DockStyle.Top;
			this._formManager.SetEnabled(this._listView, false);
			this._listView.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._listView.FullRowSelect = true;
			this._listView.HideSelection = false;
			this._listView.Location = new System.Drawing.Point(204, 72);
			this._listView.Name = "_listView";
			this._formManager.SetNamespace(this._listView, "_listView");
			this._formManager.SetOptions(this._listView, QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Enabled);
			this._listView.Size = new System.Drawing.Size(428, 152);
			this._listView.SmallImageList = this._imageList;
			this._listView.StateImageList = this._treeListImages;
			this._listView.TabIndex = 2;
			this._listView.View = System.Windows.Forms.View.Details;
			this._listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
			this._listView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_MouseDown);
			this._listView.ItemActivate += new System.EventHandler(this.listView_ItemActivate);
			this._listView.SizeChanged += new System.EventHandler(this.listView_SizeChanged);
			this._listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
			this._listView.Enter += new System.EventHandler(this.listView_Enter);
			this._listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			this._chTitle.Text = "Title";
			this._chTitle.Width = 128;
			this._chDate.Text = "Date";
			this._chDate.Width = 130;
			this._chAuthor.Text = "Author";
			this._chAuthor.Width = 81;
			this._chSubject.Text = "Subject";
			this._chSubject.Width = 81;
			this._chFlag.Text = "";
			this._chFlag.Width = 10;
			this._listViewPopupMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this._miMarkRead,
																								this._miMarkUnread,
																								this._miLockItem,
																								this._miFlag,
																								this._miSeparator8,
																								this._miDeleteItem,
																								this._miSeparator9,
																								this._miOpenInSeparateWindow,
																								this._miCopyLinkToClipboard,
																								this._miSendAsEmail,
																								this._miSeparator3,
																								this._miItemLinkCosmos,
																								this._miSeparator10,
																								this._miMarkAllRead,
																								this._miMarkAllUnread,
																								this._miDeleteAll,
																								this._miSelectAll,
																								this._miSeparator4,
																								this._miRemoveSortOrder,
																								this._miBlogThis});
			this._listViewPopupMenu.Popup += new System.EventHandler(this.listViewPopupMenu_Popup);
			this._miMarkRead.Index = 0;
			this._miMarkRead.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
			this._miMarkRead.Text = "Mark &Read";
			this._miMarkRead.Click += new System.EventHandler(this.miMarkRead_Click);
			this._miMarkUnread.Index = 1;
			this._miMarkUnread.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
			this._miMarkUnread.Text = "Mark &Unread";
			this._miMarkUnread.Click += new System.EventHandler(this.miMarkUnread_Click);
			this._miLockItem.Index = 2;
			this._miLockItem.Shortcut = System.Windows.Forms.Shortcut.CtrlL;
			this._miLockItem.Text = "&Lock Item";
			this._miLockItem.Click += new System.EventHandler(this.miLockItem_Click);
			this._miFlag.Index = 3;
			this._miFlag.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this._miFlag0,
																					this._miFlag1,
																					this._miFlag2,
																					this._miFlag3,
																					this._miFlag4,
																					this._miFlag5,
																					this._miFlag6,
																					this._miFlag7,
																					this._miFlag8,
																					this._miFlag9});
			this._miFlag.Text = "&Flag";
			this._miFlag.Popup += new System.EventHandler(this.miFlag_Popup);
			this._miFlag0.Index = 0;
			this._miFlag0.Shortcut = System.Windows.Forms.Shortcut.Ctrl0;
			this._miFlag0.ShowShortcut = false;
			this._miFlag0.Text = "0";
			this._miFlag0.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag1.Index = 1;
			this._miFlag1.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
			this._miFlag1.ShowShortcut = false;
			this._miFlag1.Text = "1";
			this._miFlag1.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag2.Index = 2;
			this._miFlag2.Shortcut = System.Windows.Forms.Shortcut.Ctrl2;
			this._miFlag2.ShowShortcut = false;
			this._miFlag2.Text = "2";
			this._miFlag2.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag3.Index = 3;
			this._miFlag3.Shortcut = System.Windows.Forms.Shortcut.Ctrl3;
			this._miFlag3.ShowShortcut = false;
			this._miFlag3.Text = "3";
			this._miFlag3.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag4.Index = 4;
			this._miFlag4.Shortcut = System.Windows.Forms.Shortcut.Ctrl4;
			this._miFlag4.ShowShortcut = false;
			this._miFlag4.Text = "4";
			this._miFlag4.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag5.Index = 5;
			this._miFlag5.Shortcut = System.Windows.Forms.Shortcut.Ctrl5;
			this._miFlag5.ShowShortcut = false;
			this._miFlag5.Text = "5";
			this._miFlag5.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag6.Index = 6;
			this._miFlag6.Shortcut = System.Windows.Forms.Shortcut.Ctrl6;
			this._miFlag6.ShowShortcut = false;
			this._miFlag6.Text = "6";
			this._miFlag6.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag7.Index = 7;
			this._miFlag7.Shortcut = System.Windows.Forms.Shortcut.Ctrl7;
			this._miFlag7.ShowShortcut = false;
			this._miFlag7.Text = "7";
			this._miFlag7.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag8.Index = 8;
			this._miFlag8.Shortcut = System.Windows.Forms.Shortcut.Ctrl8;
			this._miFlag8.ShowShortcut = false;
			this._miFlag8.Text = "8";
			this._miFlag8.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miFlag9.Index = 9;
			this._miFlag9.Shortcut = System.Windows.Forms.Shortcut.Ctrl9;
			this._miFlag9.ShowShortcut = false;
			this._miFlag9.Text = "9";
			this._miFlag9.Click += new System.EventHandler(this.miFlag0thru9_Click);
			this._miSeparator8.Index = 4;
			this._miSeparator8.Text = "-";
			this._miDeleteItem.Index = 5;
			this._miDeleteItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this._miDeleteItem.Text = "&Delete Item";
			this._miDeleteItem.Click += new System.EventHandler(this.miDeleteItem_Click);
			this._miSeparator9.Index = 6;
			this._miSeparator9.Text = "-";
			this._miOpenInSeparateWindow.Index = 7;
			this._miOpenInSeparateWindow.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this._miOpenInSeparateWindow.Text = "Open in &Separate Window";
			this._miOpenInSeparateWindow.Click += new System.EventHandler(this.miOpenInSeparateWindow_Click);
			this._miCopyLinkToClipboard.Index = 8;
			this._miCopyLinkToClipboard.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this._miCopyLinkToClipboard.Text = "&Copy link to clipboard";
			this._miCopyLinkToClipboard.Click += new System.EventHandler(this.miCopyLinkToClipboard_Click);
			this._miSendAsEmail.Index = 9;
			this._miSendAsEmail.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this._miSendAsEmail.Text = "Send as &email";
			this._miSendAsEmail.Click += new System.EventHandler(this.miSendAsEmail_Click);
			this._miSeparator3.Index = 10;
			this._miSeparator3.Text = "-";
			this._miItemLinkCosmos.Index = 11;
			this._miItemLinkCosmos.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this._miItemLinkCosmos.Text = "Link Cosmos (&technorati)";
			this._miItemLinkCosmos.Click += new System.EventHandler(this.miItemLinkCosmos_Click);
			this._miSeparator10.Index = 12;
			this._miSeparator10.Text = "-";
			this._miMarkAllRead.Index = 13;
			this._miMarkAllRead.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftR;
			this._miMarkAllRead.Text = "Mark All Read";
			this._miMarkAllRead.Click += new System.EventHandler(this.miMarkAllItemsRead_Click);
			this._miMarkAllUnread.Index = 14;
			this._miMarkAllUnread.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftU;
			this._miMarkAllUnread.Text = "Mark All Unread";
			this._miMarkAllUnread.Click += new System.EventHandler(this.miMarkAllItemsUnread_Click);
			this._miDeleteAll.Index = 15;
			this._miDeleteAll.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
			this._miDeleteAll.Text = "Delete All";
			this._miDeleteAll.Click += new System.EventHandler(this.miDeleteAllItems_Click);
			this._miSelectAll.Index = 16;
			this._miSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this._miSelectAll.Text = "Select &All";
			this._miSelectAll.Click += new System.EventHandler(this.miSelectAll_Click);
			this._miSeparator4.Index = 17;
			this._miSeparator4.Text = "-";
			this._miRemoveSortOrder.Index = 18;
			this._miRemoveSortOrder.Text = "Remove sort order";
			this._miRemoveSortOrder.Click += new System.EventHandler(this.miRemoveSortOrder_Click);
			this._miBlogThis.Index = 19;
			this._miBlogThis.Text = "&Blog This";
			this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this._imageList.ImageSize = new System.Drawing.Size(16, 16);
			this._imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageList.ImageStream")));
			this._imageList.TransparentColor = System.Drawing.Color.White;
			this._treeListImages.ImageSize = new System.Drawing.Size(11, 16);
			this._treeListImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_treeListImages.ImageStream")));
			this._treeListImages.TransparentColor = System.Drawing.Color.White;
			this._statusBar.Location = new System.Drawing.Point(0, 403);
			this._statusBar.Name = "_statusBar";
			this._statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this._statusBarPanel1,
																						  this._statusBarPanel2});
			this._statusBar.ShowPanels = true;
			this._statusBar.Size = new System.Drawing.Size(632, 22);
			this._statusBar.TabIndex = 1;
			this._statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this._statusBarPanel1.Width = 536;
			this._statusBarPanel2.Width = 80;
			this._treeViewPopupMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this._miRefresh,
																							   this._miAddCategory,
																							   this._miRenameFeed,
																							   this._miUnsubscribeFeed,
																							   this._miCopyFeedLinkToClipboard,
																							   this._miSeparator1,
																							   this._miFeedLinkCosmos,
																							   this._miSeparator11,
																							   this._miMarkAllItemsRead,
																							   this._miMarkAllItemsUnread,
																							   this._miDeleteAllItems,
																							   this._miSeparator2,
																							   this._miSortByName,
																							   this._miSeparator12,
																							   this._miFeedProperties});
			this._treeViewPopupMenu.Popup += new System.EventHandler(this.treeViewPopupMenu_Popup);
			this._miRefresh.Index = 0;
			this._miRefresh.Shortcut = System.Windows.Forms.Shortcut.F5;
			this._miRefresh.Text = "&Refresh";
			this._miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
			this._miAddCategory.Index = 1;
			this._miAddCategory.Shortcut = System.Windows.Forms.Shortcut.CtrlIns;
			this._miAddCategory.Text = "Add &category";
			this._miAddCategory.Click += new System.EventHandler(this.miAddCategory_Click);
			this._miRenameFeed.Index = 2;
			this._miRenameFeed.Shortcut = System.Windows.Forms.Shortcut.F2;
			this._miRenameFeed.Text = "Rena&me";
			this._miRenameFeed.Click += new System.EventHandler(this.miRenameFeed_Click);
			this._miUnsubscribeFeed.Index = 3;
			this._miUnsubscribeFeed.Shortcut = System.Windows.Forms.Shortcut.Del;
			this._miUnsubscribeFeed.Text = "&Unsubscribe";
			this._miUnsubscribeFeed.Click += new System.EventHandler(this.miUnsubscribeFeed_Click);
			this._miCopyFeedLinkToClipboard.Index = 4;
			this._miCopyFeedLinkToClipboard.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this._miCopyFeedLinkToClipboard.Text = "Copy Link to clipboard";
			this._miCopyFeedLinkToClipboard.Click += new System.EventHandler(this.miCopyFeedLinkToClipboard_Click);
			this._miSeparator1.Index = 5;
			this._miSeparator1.Text = "-";
			this._miFeedLinkCosmos.Index = 6;
			this._miFeedLinkCosmos.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this._miFeedLinkCosmos.Text = "Link Cosmos (&technorati)";
			this._miFeedLinkCosmos.Click += new System.EventHandler(this.miFeedLinkCosmos_Click);
			this._miSeparator11.Index = 7;
			this._miSeparator11.Text = "-";
			this._miMarkAllItemsRead.Index = 8;
			this._miMarkAllItemsRead.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftR;
			this._miMarkAllItemsRead.Text = "Mark &all items as read";
			this._miMarkAllItemsRead.Click += new System.EventHandler(this.miMarkAllItemsRead_Click);
			this._miMarkAllItemsUnread.Index = 9;
			this._miMarkAllItemsUnread.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftU;
			this._miMarkAllItemsUnread.Text = "Mark all items as u&nread";
			this._miMarkAllItemsUnread.Click += new System.EventHandler(this.miMarkAllItemsUnread_Click);
			this._miDeleteAllItems.Index = 10;
			this._miDeleteAllItems.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
			this._miDeleteAllItems.Text = "Delete all &items";
			this._miDeleteAllItems.Click += new System.EventHandler(this.miDeleteAllItems_Click);
			this._miSeparator2.Index = 11;
			this._miSeparator2.Text = "-";
			this._miSortByName.Index = 12;
			this._miSortByName.Text = "Sort &by name";
			this._miSortByName.Click += new System.EventHandler(this.miSortByName_Click);
			this._miSeparator12.Index = 13;
			this._miSeparator12.Text = "-";
			this._miFeedProperties.Index = 14;
			this._miFeedProperties.Text = "Properties";
			this._miFeedProperties.Click += new System.EventHandler(this.miFeedProperties_Click);
			this._verticalSplitter.Location = new System.Drawing.Point(200, 24);
			this._verticalSplitter.Name = "_verticalSplitter";
			this._verticalSplitter.Size = new System.Drawing.Size(4, 379);
			this._verticalSplitter.TabIndex = 3;
			this._verticalSplitter.TabStop = false;
			this._horizontalSplitter.Cursor = System.Windows.Forms.Cursors.HSplit;
			this._horizontalSplitter.Dock = System.Windows.Forms.DockStyle.Top;
			this._horizontalSplitter.Location = new System.Drawing.Point(204, 224);
			this._horizontalSplitter.Name = "_horizontalSplitter";
			this._horizontalSplitter.Size = new System.Drawing.Size(428, 4);
			this._horizontalSplitter.TabIndex = 4;
			this._horizontalSplitter.TabStop = false;
			this._webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this._webBrowser.Enabled = true;
			this._webBrowser.Location = new System.Drawing.Point(204, 228);
			this._webBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("_webBrowser.OcxState")));
			this._webBrowser.Size = new System.Drawing.Size(428, 175);
			this._webBrowser.TabIndex = 6;
			this._webBrowser.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.webBrowser_StatusTextChange);
			this._webBrowser.WindowClosing += new AxSHDocVw.DWebBrowserEvents2_WindowClosingEventHandler(this.webBrowser_WindowClosing);
			this._webBrowser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.webBrowser_DocumentComplete);
			this._systemTrayIcon.ContextMenu = this._systemTrayPopupMenu;
			this._systemTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("_systemTrayIcon.Icon")));
			this._systemTrayIcon.Text = "SharpReader";
			this._systemTrayIcon.DoubleClick += new System.EventHandler(this.systemTrayIcon_DoubleClick);
			this._systemTrayPopupMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								  this._miOpenSharpReader,
																								  this._miRefreshAll,
																								  this._miSeparator0,
																								  this._miExit2});
			this._miOpenSharpReader.DefaultItem = true;
			this._miOpenSharpReader.Index = 0;
			this._miOpenSharpReader.Text = "&Open";
			this._miOpenSharpReader.Click += new System.EventHandler(this.miOpenSharpReader_Click);
			this._miRefreshAll.Index = 1;
			this._miRefreshAll.Text = "&Refresh all";
			this._miRefreshAll.Click += new System.EventHandler(this.miRefreshAll_Click);
			this._miSeparator0.Index = 2;
			this._miSeparator0.Text = "-";
			this._miExit2.Index = 3;
			this._miExit2.Text = "E&xit";
			this._miExit2.Click += new System.EventHandler(this.miExit_Click);
			this._mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this._miFile,
																					  this._miTools,
																					  this._miHelp});
			this._miFile.Index = 0;
			this._miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this._miOpenRssFeed,
																					this._miSubscribeToCurrentFeed,
																					this._miSeparator7,
																					this._miExportSubscriptions,
																					this._miImportSubscriptions,
																					this._miSeparator6,
																					this._miExit});
			this._miFile.Text = "&File";
			this._miOpenRssFeed.Index = 0;
			this._miOpenRssFeed.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this._miOpenRssFeed.Text = "&Open RSS Feed";
			this._miOpenRssFeed.Click += new System.EventHandler(this.miOpenRssFeed_Click);
			this._miSubscribeToCurrentFeed.Index = 1;
			this._miSubscribeToCurrentFeed.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this._miSubscribeToCurrentFeed.Text = "&Subscribe to Current Feed";
			this._miSubscribeToCurrentFeed.Click += new System.EventHandler(this.miSubscribeToCurrentFeed_Click);
			this._miSeparator7.Index = 2;
			this._miSeparator7.Text = "-";
			this._miExportSubscriptions.Index = 3;
			this._miExportSubscriptions.Text = "&Export Subscriptions";
			this._miExportSubscriptions.Click += new System.EventHandler(this.miExportSubscriptions_Click);
			this._miImportSubscriptions.Index = 4;
			this._miImportSubscriptions.Text = "&Import Subscriptions";
			this._miImportSubscriptions.Click += new System.EventHandler(this.miImportSubscriptions_Click);
			this._miSeparator6.Index = 5;
			this._miSeparator6.Text = "-";
			this._miExit.Index = 6;
			this._miExit.Text = "E&xit";
			this._miExit.Click += new System.EventHandler(this.miExit_Click);
			this._miTools.Index = 1;
			this._miTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this._miFilter,
																					 this._miFeedProperties2,
																					 this._miSeparator13,
																					 this._miLayout,
																					 this._miOptions});
			this._miTools.Text = "&Tools";
			this._miFilter.Index = 0;
			this._miFilter.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftF;
			this._miFilter.Text = "&Filter";
			this._miFilter.Click += new System.EventHandler(this.miFilter_Click);
			this._miFeedProperties2.Index = 1;
			this._miFeedProperties2.Text = "Feed &Properties";
			this._miFeedProperties2.Click += new System.EventHandler(this.miFeedProperties_Click);
			this._miSeparator13.Index = 2;
			this._miSeparator13.Text = "-";
			this._miLayout.Index = 3;
			this._miLayout.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this._miLayoutLandscape,
																					  this._miLayoutPortrait,
																					  this._miLayoutWidescreen});
			this._miLayout.Text = "&Layout";
			this._miLayout.Visible = false;
			this._miLayoutLandscape.Index = 0;
			this._miLayoutLandscape.Text = "Landscape";
			this._miLayoutLandscape.Click += new System.EventHandler(this.miLayoutLandscape_Click);
			this._miLayoutPortrait.Index = 1;
			this._miLayoutPortrait.Text = "Portrait";
			this._miLayoutPortrait.Click += new System.EventHandler(this.miLayoutPortrait_Click);
			this._miLayoutWidescreen.Index = 2;
			this._miLayoutWidescreen.Text = "Widescreen";
			this._miLayoutWidescreen.Click += new System.EventHandler(this.miLayoutWidescreen_Click);
			this._miOptions.Index = 4;
			this._miOptions.Text = "&Options...";
			this._miOptions.Click += new System.EventHandler(this.miOptions_Click);
			this._miHelp.Index = 2;
			this._miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this._miIntroduction,
																					this._miFAQ,
																					this._miSharpReaderFeed,
																					this._miSeparator5,
																					this._miAbout});
			this._miHelp.Text = "&Help";
			this._miIntroduction.Index = 0;
			this._miIntroduction.Text = "&Introduction";
			this._miIntroduction.Click += new System.EventHandler(this.miIntroduction_Click);
			this._miFAQ.Index = 1;
			this._miFAQ.Text = "FA&Q";
			this._miFAQ.Click += new System.EventHandler(this.miFAQ_Click);
			this._miSharpReaderFeed.Index = 2;
			this._miSharpReaderFeed.Text = "&SharpReader Feed";
			this._miSharpReaderFeed.Click += new System.EventHandler(this.miSharpReaderFeed_Click);
			this._miSeparator5.Index = 3;
			this._miSeparator5.Text = "-";
			this._miAbout.Index = 4;
			this._miAbout.Text = "&About";
			this._miAbout.Click += new System.EventHandler(this.miAbout_Click);
			this._gbFilter.Controls.Add(this._btApplyFilter);
			this._gbFilter.Controls.Add(this._cbLocked);
			this._gbFilter.Controls.Add(this._cbUnreadOnly);
			this._gbFilter.Controls.Add(this._tbFilter);
			this._gbFilter.Controls.Add(this._cbFlag);
			this._gbFilter.Controls.Add(this._cbFilterAge);
			this._gbFilter.Controls.Add(this._lbAge);
			this._gbFilter.Controls.Add(this._lbFilterText);
			this._gbFilter.Controls.Add(this._lbFlag);
			this._gbFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this._gbFilter.Location = new System.Drawing.Point(204, 24);
			this._gbFilter.Name = "_gbFilter";
			this._gbFilter.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this._gbFilter.Size = new System.Drawing.Size(428, 48);
			this._gbFilter.TabIndex = 10;
			this._gbFilter.TabStop = false;
			this._gbFilter.Text = "Filter";
			this._gbFilter.Visible = false;
			this._btApplyFilter.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._btApplyFilter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btApplyFilter.Location = new System.Drawing.Point(348, 13);
			this._btApplyFilter.Name = "_btApplyFilter";
			this._btApplyFilter.Size = new System.Drawing.Size(72, 23);
			this._btApplyFilter.TabIndex = 18;
			this._btApplyFilter.Text = "Apply Filter";
			this._btApplyFilter.Click += new System.EventHandler(this.btApplyFilter_Click);
			this._cbLocked.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._cbLocked.Location = new System.Drawing.Point(256, 22);
			this._cbLocked.Name = "_cbLocked";
			this._cbLocked.Size = new System.Drawing.Size(93, 24);
			this._cbLocked.TabIndex = 17;
			this._cbLocked.Text = "Locked Only";
			this._cbLocked.KeyDown += new System.Windows.Forms.KeyEventHandler(this.filter_KeyDown);
			this._cbUnreadOnly.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._cbUnreadOnly.Location = new System.Drawing.Point(256, 6);
			this._cbUnreadOnly.Name = "_cbUnreadOnly";
			this._cbUnreadOnly.Size = new System.Drawing.Size(93, 24);
			this._cbUnreadOnly.TabIndex = 16;
			this._cbUnreadOnly.Text = "Unread Only";
			this._cbUnreadOnly.KeyDown += new System.Windows.Forms.KeyEventHandler(this.filter_KeyDown);
			this._tbFilter.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this._formManager.SetEnabled(this._tbFilter, false);
			this._tbFilter.Font = new System.Drawing.Font("Arial", 8F);
			this._tbFilter.Location = new System.Drawing.Point(35, 14);
			this._tbFilter.Name = "_tbFilter";
			this._formManager.SetNamespace(this._tbFilter, "_tbFilter");
			this._formManager.SetOptions(this._tbFilter, QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Enabled | QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Suggest | QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.ListAlwaysVisible);
			this._tbFilter.Size = new System.Drawing.Size(24, 20);
			this._tbFilter.TabIndex = 11;
			this._tbFilter.Text = "";
			this._tbFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.filter_KeyDown);
			this._tbFilter.Enter += new System.EventHandler(this.textBox_Enter);
			this._cbFlag.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._cbFlag.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbFlag.Items.AddRange(new object[] {
														 "",
														 "0",
														 "1",
														 "2",
														 "3",
														 "4",
														 "5",
														 "6",
														 "7",
														 "8",
														 "9"});
			this._cbFlag.Location = new System.Drawing.Point(214, 14);
			this._cbFlag.Name = "_cbFlag";
			this._cbFlag.Size = new System.Drawing.Size(40, 21);
			this._cbFlag.TabIndex = 15;
			this._cbFlag.KeyDown += new System.Windows.Forms.KeyEventHandler(this.filter_KeyDown);
			this._cbFilterAge.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._cbFilterAge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbFilterAge.Location = new System.Drawing.Point(93, 14);
			this._cbFilterAge.Name = "_cbFilterAge";
			this._cbFilterAge.Size = new System.Drawing.Size(88, 21);
			this._cbFilterAge.TabIndex = 13;
			this._cbFilterAge.KeyDown += new System.Windows.Forms.KeyEventHandler(this.filter_KeyDown);
			this._cbFilterAge.SelectedIndexChanged += new System.EventHandler(this.cbFilterAge_SelectedIndexChanged);
			this._lbAge.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._lbAge.Location = new System.Drawing.Point(65, 18);
			this._lbAge.Name = "_lbAge";
			this._lbAge.Size = new System.Drawing.Size(40, 20);
			this._lbAge.TabIndex = 12;
			this._lbAge.Text = "Age:";
			this._lbFilterText.Location = new System.Drawing.Point(4, 18);
			this._lbFilterText.Name = "_lbFilterText";
			this._lbFilterText.Size = new System.Drawing.Size(32, 20);
			this._lbFilterText.TabIndex = 10;
			this._lbFilterText.Text = "Text:";
			this._lbFlag.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._lbFlag.Location = new System.Drawing.Point(184, 18);
			this._lbFlag.Name = "_lbFlag";
			this._lbFlag.Size = new System.Drawing.Size(40, 20);
			this._lbFlag.TabIndex = 14;
			this._lbFlag.Text = "Flag:";
			this._tmrExpandTreeNode.Interval = 500;
			this._tmrExpandTreeNode.Tick += new System.EventHandler(this.tmrExpandTreeNode_Tick);
			this._tmrMarkItemRead.Interval = 700;
			this._tmrMarkItemRead.Tick += new System.EventHandler(this.tmrMarkItemRead_Tick);
			this._tmrDelayedCategoryRefresh.Interval = 2000;
			this._tmrDelayedCategoryRefresh.Tick += new System.EventHandler(this.tmrDelayedCategoryRefresh_Tick);
			this._saveSubscriptionsDialog.DefaultExt = "opml";
			this._saveSubscriptionsDialog.Filter = "OPML files|*.opml|All files|*.*";
			this._saveSubscriptionsDialog.Title = "Export Subscriptions";
			this._loadSubscriptionsDialog.DefaultExt = "opml";
			this._loadSubscriptionsDialog.Filter = "OPML files|*.opml|All files|*.*";
			this._loadSubscriptionsDialog.Title = "Import Subscriptions";
			this._tmrShowPage.Interval = 200;
			this._tmrShowPage.Tick += new System.EventHandler(this.tmrShowPage_Tick);
			this._tmrUpdateTreenodeText.Interval = 500;
			this._tmrUpdateTreenodeText.Tick += new System.EventHandler(this.tmrUpdateTreenodeText_Tick);
			this._tmrAutoSave.Enabled = true;
			this._tmrAutoSave.Interval = 120000;
			this._tmrAutoSave.Tick += new System.EventHandler(this.tmrAutoSave_Tick);
			this._leftPanel.Controls.Add(this._treeView);
			this._leftPanel.Controls.Add(this._leftHorizonalSplitter);
			this._leftPanel.Controls.Add(this._gbFeedProperties);
			this._leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this._leftPanel.Location = new System.Drawing.Point(0, 24);
			this._leftPanel.Name = "_leftPanel";
			this._leftPanel.Size = new System.Drawing.Size(200, 379);
			this._leftPanel.TabIndex = 11;
			this._treeView.AllowDrop = true;
			this._treeView.ContextMenu = this._treeViewPopupMenu;
			this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._formManager.SetEnabled(this._treeView, false);
			this._treeView.HideSelection = false;
			this._treeView.HotTracking = true;
			this._treeView.ImageList = this._imageList;
			this._treeView.Location = new System.Drawing.Point(0, 0);
			this._treeView.Name = "_treeView";
			this._formManager.SetNamespace(this._treeView, "_treeView");
			this._formManager.SetOptions(this._treeView, QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Enabled);
			this._treeView.ShowRootLines = false;
			this._treeView.Size = new System.Drawing.Size(200, 136);
			this._treeView.TabIndex = 1;
			this._treeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_BeforeLabelEdit);
			this._treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
			this._treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);
			this._treeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterExpand);
			this._treeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCollapse);
			this._treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
			this._treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
			this._treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this._treeView.GetNodeInfo += new Pritatia.Components.GetNodeInfoDelegate(this._treeView_GetNodeInfo);
			this._treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_AfterLabelEdit);
			this._treeView.DoubleClick += new System.EventHandler(this.treeView_DoubleClick);
			this._treeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseMove);
			this._treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
			this._treeView.DragLeave += new System.EventHandler(this.treeView_DragLeave);
			this._leftHorizonalSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._leftHorizonalSplitter.Location = new System.Drawing.Point(0, 136);
			this._leftHorizonalSplitter.Name = "_leftHorizonalSplitter";
			this._leftHorizonalSplitter.Size = new System.Drawing.Size(200, 3);
			this._leftHorizonalSplitter.TabIndex = 3;
			this._leftHorizonalSplitter.TabStop = false;
			this._gbFeedProperties.Controls.Add(this._nodeProperties);
			this._gbFeedProperties.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._gbFeedProperties.Location = new System.Drawing.Point(0, 139);
			this._gbFeedProperties.Name = "_gbFeedProperties";
			this._gbFeedProperties.Size = new System.Drawing.Size(200, 240);
			this._gbFeedProperties.TabIndex = 2;
			this._gbFeedProperties.TabStop = false;
			this._gbFeedProperties.Text = "Feed Properties";
			this._gbFeedProperties.Visible = false;
			this._nodeProperties.CommandsVisibleIfAvailable = true;
			this._nodeProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this._nodeProperties.LargeButtons = false;
			this._nodeProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
			this._nodeProperties.Location = new System.Drawing.Point(3, 16);
			this._nodeProperties.Name = "_nodeProperties";
			this._nodeProperties.Size = new System.Drawing.Size(194, 221);
			this._nodeProperties.TabIndex = 0;
			this._nodeProperties.Text = "PropertyGrid";
			this._nodeProperties.ViewBackColor = System.Drawing.SystemColors.Window;
			this._nodeProperties.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this._pnToolBar.Controls.Add(this._tbRssUrl);
			this._pnToolBar.Controls.Add(this._lbSearch);
			this._pnToolBar.Controls.Add(this._lbAddress);
			this._pnToolBar.Controls.Add(this._btSubscribe);
			this._pnToolBar.Controls.Add(this._tbSearch);
			this._pnToolBar.Controls.Add(this._pnSpacer);
			this._pnToolBar.Controls.Add(this._btRefresh);
			this._pnToolBar.Dock = System.Windows.Forms.DockStyle.Top;
			this._pnToolBar.DockPadding.All = 1;
			this._pnToolBar.Location = new System.Drawing.Point(0, 0);
			this._pnToolBar.Name = "_pnToolBar";
			this._pnToolBar.Size = new System.Drawing.Size(632, 24);
			this._pnToolBar.TabIndex = 14;
			this._tbRssUrl.AllowDrop = true;
			this._tbRssUrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._formManager.SetEnabled(this._tbRssUrl, false);
			this._tbRssUrl.Location = new System.Drawing.Point(218, 1);
			this._tbRssUrl.Name = "_tbRssUrl";
			this._formManager.SetNamespace(this._tbRssUrl, "_tbRssUrl");
			this._formManager.SetOptions(this._tbRssUrl, QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Enabled | QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Suggest | QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.ListAlwaysVisible);
			this._tbRssUrl.Size = new System.Drawing.Size(236, 20);
			this._tbRssUrl.TabIndex = 17;
			this._tbRssUrl.Text = "";
			this._tbRssUrl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbRssUrl_KeyDown);
			this._tbRssUrl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbRssUrl_KeyPress);
			this._tbRssUrl.DragOver += new System.Windows.Forms.DragEventHandler(this.tbRssUrl_DragOver);
			this._tbRssUrl.DragDrop += new System.Windows.Forms.DragEventHandler(this.tbRssUrl_DragDrop);
			this._tbRssUrl.Enter += new System.EventHandler(this.textBox_Enter);
			this._lbSearch.BackColor = System.Drawing.Color.Transparent;
			this._lbSearch.Dock = System.Windows.Forms.DockStyle.Right;
			this._lbSearch.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this._lbSearch.Location = new System.Drawing.Point(454, 1);
			this._lbSearch.Name = "_lbSearch";
			this._lbSearch.Size = new System.Drawing.Size(61, 22);
			this._lbSearch.TabIndex = 18;
			this._lbSearch.Text = "  &Search: ";
			this._lbSearch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._lbAddress.BackColor = System.Drawing.Color.Transparent;
			this._lbAddress.Dock = System.Windows.Forms.DockStyle.Left;
			this._lbAddress.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this._lbAddress.Location = new System.Drawing.Point(157, 1);
			this._lbAddress.Name = "_lbAddress";
			this._lbAddress.Size = new System.Drawing.Size(61, 22);
			this._lbAddress.TabIndex = 16;
			this._lbAddress.Text = "  A&ddress: ";
			this._lbAddress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._btSubscribe.Dock = System.Windows.Forms.DockStyle.Left;
			this._btSubscribe.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._btSubscribe.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btSubscribe.ImageIndex = 5;
			this._btSubscribe.ImageList = this._imageList;
			this._btSubscribe.Location = new System.Drawing.Point(74, 1);
			this._btSubscribe.Name = "_btSubscribe";
			this._btSubscribe.Size = new System.Drawing.Size(83, 22);
			this._btSubscribe.TabIndex = 15;
			this._btSubscribe.TabStop = false;
			this._btSubscribe.Text = "S&ubscribe";
			this._btSubscribe.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._btSubscribe.Click += new System.EventHandler(this.miSubscribeToCurrentFeed_Click);
			this._tbSearch.Dock = System.Windows.Forms.DockStyle.Right;
			this._formManager.SetEnabled(this._tbSearch, false);
			this._tbSearch.Location = new System.Drawing.Point(515, 1);
			this._tbSearch.Name = "_tbSearch";
			this._formManager.SetNamespace(this._tbSearch, "_tbSearch");
			this._formManager.SetOptions(this._tbSearch, QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Enabled | QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.Suggest | QuabeTro.Windows.Forms.AutoComplete.AutoCompleteOptions.ListAlwaysVisible);
			this._tbSearch.Size = new System.Drawing.Size(116, 20);
			this._tbSearch.TabIndex = 19;
			this._tbSearch.Text = "";
			this._tbSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
			this._tbSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbSearch_KeyPress);
			this._tbSearch.Enter += new System.EventHandler(this.textBox_Enter);
			this._pnSpacer.Dock = System.Windows.Forms.DockStyle.Left;
			this._pnSpacer.Location = new System.Drawing.Point(71, 1);
			this._pnSpacer.Name = "_pnSpacer";
			this._pnSpacer.Size = new System.Drawing.Size(3, 22);
			this._pnSpacer.TabIndex = 20;
			this._btRefresh.Dock = System.Windows.Forms.DockStyle.Left;
			this._btRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._btRefresh.ForeColor = System.Drawing.SystemColors.ControlText;
			this._btRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btRefresh.ImageIndex = 0;
			this._btRefresh.ImageList = this._imageList;
			this._btRefresh.Location = new System.Drawing.Point(1, 1);
			this._btRefresh.Name = "_btRefresh";
			this._btRefresh.Size = new System.Drawing.Size(70, 22);
			this._btRefresh.TabIndex = 14;
			this._btRefresh.TabStop = false;
			this._btRefresh.Text = "Refresh";
			this._btRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._btRefresh.Click += new System.EventHandler(this.miRefresh_Click);
			this._browserProgress.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._browserProgress.Location = new System.Drawing.Point(432, 409);
			this._browserProgress.Name = "_browserProgress";
			this._browserProgress.Size = new System.Drawing.Size(93, 13);
			this._browserProgress.TabIndex = 15;
			this._browserProgress.Visible = false;
			this._tmrRemoveBrowserProgressBar.Interval = 300;
			this._tmrRemoveBrowserProgressBar.Tick += new System.EventHandler(this.tmrRemoveBrowserProgressBar_Tick);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(632, 425);
			this.Controls.Add(this._webBrowser);
			this.Controls.Add(this._browserProgress);
			this.Controls.Add(this._horizontalSplitter);
			this.Controls.Add(this._listView);
			this.Controls.Add(this._gbFilter);
			this.Controls.Add(this._verticalSplitter);
			this.Controls.Add(this._leftPanel);
			this.Controls.Add(this._statusBar);
			this.Controls.Add(this._pnToolBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this._mainMenu;
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Name = "SharpReaderForm";
			this.Text = "SharpReader";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SharpReaderForm_Closing);
			this.Load += new System.EventHandler(this.SharpReaderForm_Load);
			this.Activated += new System.EventHandler(this.SharpReaderForm_Activated);
			this.Deactivate += new System.EventHandler(this.SharpReaderForm_Deactivate);
			((System.ComponentModel.ISupportInitialize)(this._statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._webBrowser)).EndInit();
			this._gbFilter.ResumeLayout(false);
			this._leftPanel.ResumeLayout(false);
			this._gbFeedProperties.ResumeLayout(false);
			this._pnToolBar.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._formManager)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
