/*
 * Declares the main window's controls, its shared runtime state, and the lookup tables used by the
 * form's other parts. Several fields connect those parts: _currentFeedNode is the node whose items
 * the list shows, _lockBrowser holds off browser updates while the list is rebuilt, and
 * _listViewItemSorter is applied only during a refresh. The flag tables are indexed by an item's
 * flag plus one, and the filter-age arrays run in parallel with the age combo box. The highlight
 * script wraps the first case-insensitive match of a word in each text node in a yellow span. It
 * walks children backwards so that splitting a node never shifts the ones still to be visited, and
 * it skips script and style elements.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using SharpReader.Log;
using SharpReader.Model;
using SharpReader.Settings;
using SharpReader.Subscriptionserver;

namespace SharpReader.UI {
	// The main window's controls, state, tables and constants.
	public partial class SharpReaderForm {
		private System.ComponentModel.IContainer components;
		private ListView _listView;
		/// <summary>
		/// Every row has these columns in this order: title, date, author, subject, flag. So the
		/// flag cell is sub-item 4, and the comparer sorts column 1 by date and column 4 by flag.
		/// </summary>
		private ColumnHeader _chTitle, _chDate, _chAuthor, _chSubject, _chFlag;
		private ContextMenu _listViewPopupMenu, _treeViewPopupMenu, _systemTrayPopupMenu, _pluginsPopupMenu;
		/// <summary>
		/// _miFlag0 to _miFlag9 share one click handler that parses the entry's text as the flag
		/// number, so their texts must stay "0" to "9".
		/// </summary>
		private MenuItem _miMarkRead, _miMarkUnread, _miLockItem, _miFlag, _miFlag0, _miFlag1, _miFlag2,
			_miFlag3, _miFlag4, _miFlag5, _miFlag6, _miFlag7, _miFlag8, _miFlag9, _miSeparator8, _miDeleteItem,
			_miSeparator9, _miOpenInSeparateWindow, _miCopyLinkToClipboard, _miSendAsEmail, _miSeparator3,
			_miItemLinkCosmos, _miSeparator10, _miMarkAllRead, _miMarkAllUnread, _miDeleteAll, _miSelectAll,
			_miSeparator4, _miRemoveSortOrder, _miBlogThis, _miRefresh, _miAddCategory, _miRenameFeed,
			_miUnsubscribeFeed, _miCopyFeedLinkToClipboard, _miSeparator1, _miFeedLinkCosmos, _miSeparator11,
			_miMarkAllItemsRead, _miMarkAllItemsUnread, _miDeleteAllItems, _miSeparator2, _miSortByName,
			_miSeparator12, _miFeedProperties, _miOpenSharpReader, _miRefreshAll, _miSeparator0, _miExit2,
			_miFile, _miOpenRssFeed, _miSubscribeToCurrentFeed, _miSeparator7, _miExportSubscriptions,
			_miImportSubscriptions, _miSeparator6, _miExit, _miTools, _miFilter, _miFeedProperties2,
			_miSeparator13, _miLayout, _miLayoutLandscape, _miLayoutPortrait, _miLayoutWidescreen, _miOptions,
			_miHelp, _miIntroduction, _miFAQ, _miSharpReaderFeed, _miSeparator5, _miAbout;
		private ImageList _imageList, _treeListImages;
		private StatusBar _statusBar;
		private StatusBarPanel _statusBarPanel1, _statusBarPanel2;
		private Splitter _verticalSplitter, _horizontalSplitter, _leftHorizonalSplitter;
		private AxSHDocVw.AxWebBrowser _webBrowser;
		private NotifyIcon _systemTrayIcon;
		private MainMenu _mainMenu;
		private GroupBox _gbFilter, _gbFeedProperties;
		private Button _btApplyFilter, _btSubscribe, _btRefresh;
		private CheckBox _cbLocked, _cbUnreadOnly;
		private TextBox _tbFilter, _tbRssUrl, _tbSearch;
		private ComboBox _cbFlag, _cbFilterAge;
		private Label _lbAge, _lbFilterText, _lbFlag, _lbSearch, _lbAddress;
		/// <summary>
		/// _tmrMarkItemRead and _tmrRemoveBrowserProgressBar stop themselves in their tick
		/// handlers, so each start fires once. _tmrShowPage and _tmrRemoveBrowserProgressBar are
		/// stopped and restarted on each triggering event, so they fire one interval after the last
		/// event.
		/// </summary>
		private System.Windows.Forms.Timer _tmrExpandTreeNode, _tmrMarkItemRead, _tmrDelayedCategoryRefresh,
			_tmrShowPage, _tmrUpdateTreenodeText, _tmrAutoSave, _tmrRemoveBrowserProgressBar;
		private ToolTip _treeViewToolTip;
		private SaveFileDialog _saveSubscriptionsDialog;
		private OpenFileDialog _loadSubscriptionsDialog;
		private Panel _leftPanel, _pnToolBar, _pnSpacer;
		private Pritatia.Components.TreeViewPlus _treeView;
		private PropertyGrid _nodeProperties;
		private ProgressBar _browserProgress;
		/// <summary>
		/// Supplies the string sources of _tbSearch and _tbRssUrl. Both are cast to
		/// DropdownStringSource when a typed entry is added to their history.
		/// </summary>
		private QuabeTro.Windows.Forms.AutoComplete.FormManager _formManager;

		private static readonly ILog _logger = LogWrapper.GetLogger(typeof(SharpReaderForm));

		private AppSettings _appSettings;
		private PageServer _pageServer;
		private SubscriptionServer _subscriptionServer;
		/// <summary>
		/// A feed opened by address without subscribing has a null Tag. Such a node is removed from
		/// BlogSphere and disposed whenever another node replaces it.
		/// </summary>
		private RssFeedNode _currentFeedNode;
		/// <summary>
		/// Every RefreshListView sets this back to null.
		/// </summary>
		private RssFeedNode _delayedRefreshCategory;
		// read by the page server's thread
		private volatile string _currentItemHtml = "";
		/// <summary>
		/// _lockBrowser is true while RefreshListView swaps the rows, and makes ClearBrowserPanel
		/// and both SetBrowserHtml overloads return at once. _navigateInternally and _popupAllowed
		/// are set to true just before the form's own navigations.
		/// </summary>
		private bool _lockBrowser, _navigateInternally, _popupAllowed, _forceShutdown, _formIsActive;
		/// <summary>
		/// Null keeps rows in the order GetItems returns them; otherwise it holds the
		/// ListViewItemComparer for the last clicked column.
		/// </summary>
		private IComparer _listViewItemSorter;
		private TreeNode _toolTippedTreeNode;
		private UCOMIConnectionPoint _connectionPoint;
		private int _connectionCookie;

		// flag column: text and background by RssItem.Flag + 1 (no flag, 0 .. 9)
		private static readonly string[] flagText = { "", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
		/// <summary>
		/// Both flag tables have eleven entries, covering flags -1 to 9; any other flag makes
		/// showFlag read past an end and throw. Flag 3, for example, maps to index 4: text "3" on
		/// Color.Green.
		/// </summary>
		private static readonly Color[] flagBgColor = { SystemColors.Window, Color.Red, Color.DarkOrange, Color.Olive,
			Color.Green, Color.Teal, Color.Blue, Color.Navy, Color.Purple, Color.Maroon, Color.Gray };

		// the filter's ages, in the order of _cbFilterAge; 0 is no limit
		private static readonly int[] FILTER_AGE_MINUTES = { 0, 60, 240, 1440, 2880, 10080, 20160, 43200 };
		/// <summary>
		/// Must keep the same length and order as FILTER_AGE_MINUTES; entry 3, for example, is 1440
		/// minutes and "1 day".
		/// </summary>
		private static readonly string[] FILTER_AGE_NAMES = { "", "1 hour", "4 hours", "1 day", "2 days", "1 week", "2 weeks", "1 month" };

		// images of the blogsphere rows in _imageList
		private const int IMG_IDX_BLOGSPHERE_RESPONSE = 10, IMG_IDX_BLOGSPHERE_RESPONSE_LOCKED = 11,
			IMG_IDX_BLOGSPHERE_LINK_LOCKED = 12, IMG_IDX_BLOGSPHERE_SAME_LINK = 13, IMG_IDX_BLOGSPHERE_SAME_LINK_LOCKED = 14,
			IMG_IDX_BLOGSPHERE_INDIRECT = 15, IMG_IDX_BLOGSPHERE_INDIRECT_LOCKED = 16, IMG_IDX_BLOGSPHERE_COMMENT_RESPONSE = 17;

		// defines bodytag and hilite(node, word), which marks the word in the text under node
		private const string HILIGHT_JAVASCRIPT =
			"var bodytag = document.body;\n" +
			"function hilite(node, word) {\n" +
			"  if (node.nodeType == 3) {\n" +
			"    var i = node.nodeValue.toLowerCase().indexOf(word.toLowerCase());\n" +
			"    if (i < 0) return;\n" +
			"    var match = node.splitText(i);\n" +
			"    match.splitText(word.length);\n" +
			"    var span = document.createElement('span');\n" +
			"    span.style.backgroundColor = 'yellow';\n" +
			"    match.parentNode.replaceChild(span, match);\n" +
			"    span.appendChild(match);\n" +
			"  } else if (node.nodeType == 1 && !/^(script|style)$/i.test(node.tagName)) {\n" +
			"    for (var c = node.childNodes.length - 1; c >= 0; c--) hilite(node.childNodes[c], word);\n" +
			"  }\n" +
			"}\n";
	}
}
