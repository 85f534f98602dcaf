/*
 * Loads and saves the program's settings and its subscription list as two XML files under the
 * user's application-data folder, and keeps the cached feed contents in a cache subfolder beside
 * them. Load reads settings.xml, or falls back to defaults if it fails. It then reads
 * subscriptions.xml, recovering from the .old copy or from built-in default feeds, and finally
 * rebuilds back links and loads cached contents. Both save methods write a .new file, rotate the
 * current file to .old and move .new into place, so the last good copy stays available for that
 * recovery. The proxy and connection-limit properties read and write static AsyncWebRequest state
 * rather than fields of this object.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using log4net;
using SharpReader.IO;
using SharpReader.Log;
using SharpReader.Model;

namespace SharpReader.Settings {
		/// <summary>
		/// central place for all settings of sharpreader.
		/// </summary>
	[XmlRoot("SharpReader")]
	public class AppSettings : IDisposable {
		private bool _isNew;
		private static readonly ILog _logger;
		public const int DEFAULT_REFRESH_MINUTES = 60;

		/// <summary>
		/// Runs before any Load or save, so the folders and serializers always exist by the time
		/// those methods touch the files.
		/// </summary>
		static AppSettings() {
			_logger = LogWrapper.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
			APP_DATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SharpReader";
			_settingsSerializer = new XmlSerializer(typeof(AppSettings));
			_feedsSerializer = new XmlSerializer(typeof(RssFeedsCategory));
			Directory.CreateDirectory(APP_DATA_PATH);
			Directory.CreateDirectory(APP_DATA_PATH + "\\cache\\");
		}

		/// <summary>
		/// Forces the subscription flag on, so the subscription file is written even when nothing
		/// marked it dirty.
		/// </summary>
		public void SaveAll() {
			_subscriptionsNeedSave = true;
			SaveSubscriptions();
			SaveFeedContents();
			SaveSettings();
		}

		public void SubscriptionsNeedSave() {
			_subscriptionsNeedSave = true;
		}

		/// <summary>
		/// Skips writing unless SubscriptionsNeedSave or CreateDefaultSubscriptions set the flag
		/// since the last save.
		/// </summary>
		public void SaveSubscriptions() {
			if (!_subscriptionsNeedSave) return ;
			_logger.Debug("saving subscriptions");
			using (StreamWriter fs = File.CreateText(APP_DATA_PATH + "\\subscriptions.xml.new")) {
				_feedsSerializer.Serialize(fs, this._subscribedFeeds);
			}
			// Clears the previous backup first, because File.Move fails when the target already
			// exists. The current file then becomes the new .old.
			File.Delete(APP_DATA_PATH + "\\subscriptions.xml.old");
			if (File.Exists(APP_DATA_PATH + "\\subscriptions.xml")) 
				File.Move(APP_DATA_PATH + "\\subscriptions.xml", APP_DATA_PATH + "\\subscriptions.xml.old");
			File.Move(APP_DATA_PATH + "\\subscriptions.xml.new", APP_DATA_PATH + "\\subscriptions.xml");
			_subscriptionsNeedSave = false;
		}

		public void SaveFeedContents() {
			_subscribedFeeds.SaveContents(APP_DATA_PATH + "\\cache\\");
		}

		/// <summary>
		/// Serializes this object without SubscribedFeeds, which is XmlIgnore and kept in
		/// subscriptions.xml instead. It uses the same .new/.old rotation as SaveSubscriptions.
		/// </summary>
		public void SaveSettings() {
			using (StreamWriter fs = File.CreateText(APP_DATA_PATH + "\\settings.xml.new")) {
				_settingsSerializer.Serialize(fs, this);
			}
			File.Delete(APP_DATA_PATH + "\\settings.xml.old");
			if (File.Exists(APP_DATA_PATH + "\\settings.xml")) 
				File.Move(APP_DATA_PATH + "\\settings.xml", APP_DATA_PATH + "\\settings.xml.old");
			File.Move(APP_DATA_PATH + "\\settings.xml.new", APP_DATA_PATH + "\\settings.xml");
		}

		public static AppSettings Load() {
			AppSettings result;
			try {
				using (StreamReader fs = File.OpenText(APP_DATA_PATH + "\\settings.xml")) {
					result = (AppSettings) _settingsSerializer.Deserialize(new System.Xml.XmlTextReader(fs));
				}
			} catch (Exception e) {
				_logger.Error("Unable to load settings.xml", e);
				result = new AppSettings();
				result.Proxy = ProxySettingsWrapper.GetIEProxySettings(null);
			}
			// Runs after both branches, so a loaded proxy is still replaced from the same source
			// when this option is on.
			if (result.CopyIEProxySettingsOnStartup) {
				result.Proxy = ProxySettingsWrapper.GetIEProxySettings(result.Proxy);
			}

			if (File.Exists(APP_DATA_PATH + "\\subscriptions.xml")) {
				try {				
					result.SubscribedFeeds = ReadSubscriptionsXml();
				} catch (Exception e) {
					_logger.Error("Unable to load subscriptions.xml", e);
					// Parks the bad file as .unreadable, replacing any earlier one, and then tries
					// the .old backup in its place.
					File.Delete(APP_DATA_PATH + "\\subscriptions.xml.unreadable");
					File.Move(APP_DATA_PATH + "\\subscriptions.xml", APP_DATA_PATH + "\\subscriptions.xml.unreadable");
					if (File.Exists(APP_DATA_PATH + "\\subscriptions.xml.old")) {
						File.Move(APP_DATA_PATH + "\\subscriptions.xml.old", APP_DATA_PATH + "\\subscriptions.xml");
						try {
							result.SubscribedFeeds = ReadSubscriptionsXml();
							_logger.Debug("subscriptions.xml.old succesfully loaded");
						} catch (Exception) {
							// The backup was moved to subscriptions.xml before the retry, so that
							// path is what gets parked as .old.unreadable here.
							File.Delete(APP_DATA_PATH + "\\subscriptions.xml.old.unreadable");
							File.Move(APP_DATA_PATH + "\\subscriptions.xml", APP_DATA_PATH + "\\subscriptions.xml.old.unreadable");
							_logger.Warn("Unable to load subscriptions.xml.old as well - restarting with default feeds (sorry)", e);
							CreateDefaultSubscriptions(result);
						}
					} else {
						_logger.Warn("No subscriptions.xml.old found - restarting with default feeds (sorry)");
						CreateDefaultSubscriptions(result);
					}					
				}
			} else {
				_logger.Warn("No subscriptions.xml found - adding default feeds");
				CreateDefaultSubscriptions(result);
			}
			// Runs on every path, whether the feeds were loaded or are defaults.
			result.SubscribedFeeds.RefreshBackLinks();
			result.SubscribedFeeds.LoadContents(APP_DATA_PATH + "\\cache\\");
			return result;
		}

		/// <summary>
		/// Fills the default category and its feeds, marks the list for saving and sets IsNew. This
		/// is the only place IsNew becomes true.
		/// </summary>
		private static void CreateDefaultSubscriptions(AppSettings result) {
			result.SubscribedFeeds.Name = "Subscribed Feeds";
			result.SubscribedFeeds.RefreshMinutes = DEFAULT_REFRESH_MINUTES;
			result.SubscribedFeeds.PurgeUnreadItems = DefaultableBoolean.Yes;
			result.SubscribedFeeds.PurgeMaxDays = 14;
			result.SubscribedFeeds.AddFeed("Developer Weblog", "http://www.devweblog.example/weblog/rss.xml");
			result.SubscribedFeeds.AddFeed("Wired", "http://www.wired.com/news_drop/netcenter/netcenter.rdf");
			result.SubscribedFeeds.AddFeed("CNet News.com", "http://rss.com.com/2547-12-0-5.xml");
			result.SubscribedFeeds.AddFeed("Slashdot", "http://slashdot.org/slashdot.rss");
			result.SubscribedFeeds.AddFeed("Scripting News", "http://www.scripting.com/rss.xml");
			result.SubscriptionsNeedSave();
			result._isNew = true;
		}

		private static RssFeedsCategory ReadSubscriptionsXml() {
			RssFeedsCategory result;
			using (StreamReader fs = File.OpenText(APP_DATA_PATH + "\\subscriptions.xml")) {
				result = (RssFeedsCategory) _feedsSerializer.Deserialize(new System.Xml.XmlTextReader(fs));
			}
			return result;
		}

		#region Properties

		public FormState Form {
			get {return _form;}
			set {_form = value;}
		}

		public bool OpenLinksInExternalBrowser { 
			get {return _openLinksInExternalBrowser;}
			set {_openLinksInExternalBrowser = value;}
		}

		public bool ListenOnPort5335 { 
			get {return _listenOnPort5335;}
			set {_listenOnPort5335 = value;}
		}

		public bool CheckIfDefaultAggregator {
			get {return _checkIfDefaultAggregator;}
			set {_checkIfDefaultAggregator = value;}
		}

		public bool CopyIEProxySettingsOnStartup {
			get {return _copyIEProxySettingsOnStartup;}
			set {_copyIEProxySettingsOnStartup = value;}
		}

		/// <summary>
		/// No backing field: the value lives in static AsyncWebRequest state, so setting it changes
		/// the proxy for every request.
		/// </summary>
		public ProxySettingsWrapper Proxy {
			get {return AsyncWebRequest.ProxySettings;}
			set {AsyncWebRequest.ProxySettings = value;}
		}

		public MoveType GoOnDelete { 
			get {return _goOnDelete;}
			set {_goOnDelete = value;}
		}

		[XmlElement("Font")]
		public FontWrapper FontWrapper { 
			get {return _fontWrapper;}
			set {_fontWrapper = value;}
		}

		[XmlIgnore] public bool IsNew { 
			get {return _isNew;} 
		}

		/// <summary>
		/// Font used for unread items, taken from FontWrapper.BoldFont.
		/// </summary>
		[XmlIgnore] public Font UnreadFont {
			get {return _fontWrapper.BoldFont;}
		}

		/// <summary>
		/// Font used for updated items, taken from FontWrapper.ItalicFont.
		/// </summary>
		[XmlIgnore] public Font UpdatedFont {
			get {return _fontWrapper.ItalicFont;}
		}
		[XmlIgnore] public Font DefaultFont {
			get {return _fontWrapper.Font;}
		}

		public int MaxConcurrentConnections {
			get {return AsyncWebRequest.MaxConnections;}
			// Zero and negative values are ignored, so the previous limit stays.
			set {if (value > 0) AsyncWebRequest.MaxConnections = value;}
		}

		public int AlertPopupTime {
			get {return _alertPopupTime;}
			set {_alertPopupTime = value;}
		}

		public StringCollection RssUrlStrings {
			get {return _rssUrlStrings;}
			set {_rssUrlStrings = value;}
		}

		public StringCollection SearchStrings {
			get {return _searchStrings;}
			set {_searchStrings = value;}
		}

		public StringCollection FilterStrings {
			get {return _filterStrings;}
			set {_filterStrings = value;}
		}

		[XmlIgnore] public RssFeedsCategory SubscribedFeeds {
			get {return _subscribedFeeds;}
			set {_subscribedFeeds = value;}
		}
		#endregion

		#region Class Variables
		FormState _form;
		private RssFeedsCategory _subscribedFeeds = new RssFeedsCategory("Subscribed Feeds");
		private bool _openLinksInExternalBrowser = false;
		private bool _listenOnPort5335 = true;
		private bool _checkIfDefaultAggregator = true;
		private bool _copyIEProxySettingsOnStartup = false;
		private MoveType _goOnDelete = MoveType.Next;
		private FontWrapper _fontWrapper = new FontWrapper();		
		private int _alertPopupTime = 6;		
		private StringCollection _rssUrlStrings = new StringCollection();		
		private StringCollection _searchStrings = new StringCollection();
		private StringCollection _filterStrings = new StringCollection();
		private bool _subscriptionsNeedSave = false;
		public static readonly string APP_DATA_PATH;
		private static readonly XmlSerializer _settingsSerializer;
		private static readonly XmlSerializer _feedsSerializer;

		#endregion

		/// <summary>
		/// Only the subscribed feeds are disposed.
		/// </summary>
		public void Dispose() {
			_subscribedFeeds.Dispose();
		}
	}
}
