/*
 * Copies the caller's AppSettings into a tabbed options dialog, lets the user edit them, and
 * writes them back only from the OK handler after the proxy port passes validation. Fonts are
 * edited on a private FontWrapper and feed defaults through a CategoryProperties object shown in a
 * PropertyGrid, so neither reaches the settings before OK. The proxy fields are enabled and
 * disabled by the use-proxy check box's CheckedChanged handler, which runs for user clicks and for
 * the constructor's and the Internet Explorer button's assignments. Cancel closes through its
 * DialogResult, and this form writes nothing back then.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

using SharpReader.IO;
using SharpReader.Settings;

using log4net;

namespace SharpReader.UI
{
	/// <summary>
	/// Options dialog for the application settings.
	/// </summary>
	public class SettingsForm : System.Windows.Forms.Form
	{
		private static readonly ILog _logger = Log.LogWrapper.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private System.Windows.Forms.TabControl _tabControl;
		private System.Windows.Forms.TabPage _tpProxy;
		private System.Windows.Forms.Button _btnOK;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.TabPage _tpGeneral;

		private System.Windows.Forms.CheckBox _cbUseProxy;
		private System.Windows.Forms.TextBox _tbProxyAddress;
		private System.Windows.Forms.TextBox _tbProxyPort;
		private System.Windows.Forms.TextBox _tbProxyUserName;
		private System.Windows.Forms.TextBox _tbProxyPassword;
		private System.Windows.Forms.Label _lbProxyAddress;
		private System.Windows.Forms.Label _lbProxyPort;
		private System.Windows.Forms.Label _lbProxyUserName;
		private System.Windows.Forms.Label _lbProxyPassword;

		private System.Windows.Forms.Button _btnUseIESettings;
		private System.Windows.Forms.CheckBox _cbOpenLinksInExternalBrowser;
		private System.Windows.Forms.Label _lbOnItemDelete;
		private System.Windows.Forms.ComboBox _cbOnItemDelete;
		private System.Windows.Forms.CheckBox _cbListenOnPort5335;
		private System.Windows.Forms.FontDialog _fontDialog;
		private System.Windows.Forms.TabPage _tpFont;
		private System.Windows.Forms.Button _btnChangeReadFont;
		private System.Windows.Forms.Label _lbUnreadItemFont;
		private System.Windows.Forms.Label _lbReadItemFont;
		private System.Windows.Forms.Label _lbMaxConcurrentConnections;
		private System.Windows.Forms.NumericUpDown _nudMaxConcurrentConnections;
		private System.Windows.Forms.Label _lbUpdatedItemFont;
		private System.Windows.Forms.CheckBox _cbCheckIfDefaultAggregator;
		private System.Windows.Forms.CheckBox _cbCopyIESettingsOnStartup;
		private System.Windows.Forms.Label _lbAlertPopupTime;
		private System.Windows.Forms.NumericUpDown _nudAlertPopupTime;
		private System.Windows.Forms.TabPage _tpFeedProps;
		private System.Windows.Forms.PropertyGrid _feedProperties;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// The caller's settings object itself; the OK handler assigns into it directly.
		/// </summary>
		private AppSettings _appSettings;
		private CategoryProperties _categoryProperties;
		/// <summary>
		/// Dialog-local font choice, previewed on the three font labels and handed to the settings
		/// on OK.
		/// </summary>
		private FontWrapper _fontWrapper;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first, because every control field is null until it creates
		/// them.
		/// </summary>
		public SettingsForm(SharpReaderForm parentForm, AppSettings appSettings)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// As owner, the main window keeps this dialog on top of it and minimizes it along with
			// it.
			Owner = parentForm;
			_appSettings = appSettings;

			// populate form from properties
			_cbOpenLinksInExternalBrowser.Checked = _appSettings.OpenLinksInExternalBrowser;
			_cbListenOnPort5335.Checked = _appSettings.ListenOnPort5335;
			
			// The combo items are listed "Down", "Up", so their indexes must line up with the
			// MoveType values; a value outside 0..1 makes SelectedIndex throw.
			_cbOnItemDelete.SelectedIndex = (int)_appSettings.GoOnDelete;

			_cbCheckIfDefaultAggregator.Checked = _appSettings.CheckIfDefaultAggregator;
			_cbCopyIESettingsOnStartup.Checked = _appSettings.CopyIEProxySettingsOnStartup;

			// A separate wrapper lets font changes stay local until OK assigns it to the settings,
			// so Cancel leaves the saved fonts as they were.
			_fontWrapper = new FontWrapper();
			_fontWrapper.Font = _appSettings.FontWrapper.Font;
			
			// All three previews come from one base font, so a single font choice drives the read,
			// unread and updated styles.
			_lbReadItemFont.Font = _fontWrapper.Font;
			_lbUnreadItemFont.Font = _fontWrapper.BoldFont;
			_lbUpdatedItemFont.Font = _fontWrapper.ItalicFont;

			// On the null path Checked was already false, so no CheckedChanged is raised and the
			// fields keep their designer-disabled, empty state.
			if(_appSettings.Proxy == null)
				_cbUseProxy.Checked = false;
			else
			{
				// Setting Checked to true raises CheckedChanged, which enables the proxy fields
				// that start out disabled.
				_cbUseProxy.Checked = true;
				_tbProxyAddress.Text = _appSettings.Proxy.Server;
				// A port stored as 0 from an empty box comes back here as the text "0".
				_tbProxyPort.Text = _appSettings.Proxy.Port.ToString();
				_tbProxyUserName.Text = _appSettings.Proxy.UserName;
				_tbProxyPassword.Text = _appSettings.Proxy.Password;
			}

			// NumericUpDown throws if the stored value is outside its designer range of 1 to 20.
			_nudMaxConcurrentConnections.Value = _appSettings.MaxConcurrentConnections;

			// The allowed range here is 2 to 30 seconds, and a stored value outside it throws.
			_nudAlertPopupTime.Value = _appSettings.AlertPopupTime;

			// The grid edits this wrapper around the subscribed feeds rather than the feeds
			// themselves.
			_categoryProperties = new CategoryProperties(_appSettings.SubscribedFeeds, parentForm, false);
			_feedProperties.SelectedObject = _categoryProperties;

			parentForm.SetNodePropertiesDefaultValues(_appSettings.SubscribedFeeds);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Besides layout, this sets the numeric ranges and the combo items the constructor relies
		/// on, and wires the OK, font, Internet Explorer, port key-press and use-proxy handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this._tabControl = new System.Windows.Forms.TabControl();
			this._tpGeneral = new System.Windows.Forms.TabPage();
			this._nudAlertPopupTime = new System.Windows.Forms.NumericUpDown();
			this._lbAlertPopupTime = new System.Windows.Forms.Label();
			this._cbCheckIfDefaultAggregator = new System.Windows.Forms.CheckBox();
			this._nudMaxConcurrentConnections = new System.Windows.Forms.NumericUpDown();
			this._lbMaxConcurrentConnections = new System.Windows.Forms.Label();
			this._cbListenOnPort5335 = new System.Windows.Forms.CheckBox();
			this._cbOnItemDelete = new System.Windows.Forms.ComboBox();
			this._lbOnItemDelete = new System.Windows.Forms.Label();
			this._cbOpenLinksInExternalBrowser = new System.Windows.Forms.CheckBox();
			this._tpFont = new System.Windows.Forms.TabPage();
			this._lbUpdatedItemFont = new System.Windows.Forms.Label();
			this._btnChangeReadFont = new System.Windows.Forms.Button();
			this._lbReadItemFont = new System.Windows.Forms.Label();
			this._lbUnreadItemFont = new System.Windows.Forms.Label();
			this._tpFeedProps = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this._feedProperties = new System.Windows.Forms.PropertyGrid();
			this._tpProxy = new System.Windows.Forms.TabPage();
			this._cbCopyIESettingsOnStartup = new System.Windows.Forms.CheckBox();
			this._btnUseIESettings = new System.Windows.Forms.Button();
			this._tbProxyPassword = new System.Windows.Forms.TextBox();
			this._tbProxyUserName = new System.Windows.Forms.TextBox();
			this._tbProxyPort = new System.Windows.Forms.TextBox();
			this._tbProxyAddress = new System.Windows.Forms.TextBox();
			this._lbProxyPassword = new System.Windows.Forms.Label();
			this._lbProxyUserName = new System.Windows.Forms.Label();
			this._lbProxyPort = new System.Windows.Forms.Label();
			this._lbProxyAddress = new System.Windows.Forms.Label();
			this._cbUseProxy = new System.Windows.Forms.CheckBox();
			this._btnOK = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._fontDialog = new System.Windows.Forms.FontDialog();
			this._tabControl.SuspendLayout();
			this._tpGeneral.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._nudAlertPopupTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._nudMaxConcurrentConnections)).BeginInit();
			this._tpFont.SuspendLayout();
			this._tpFeedProps.SuspendLayout();
			this._tpProxy.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			this._tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Bottom)));
			this._tabControl.Controls.Add(this._tpGeneral);
			this._tabControl.Controls.Add(this._tpFont);
			this._tabControl.Controls.Add(this._tpFeedProps);
			this._tabControl.Controls.Add(this._tpProxy);
			this._tabControl.Location = new System.Drawing.Point(8, 8);
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._tabControl.Size = new System.Drawing.Size(258, 286);
			this._tabControl.TabIndex = 0;
			// 
			// _tpGeneral
			// 
			this._tpGeneral.Controls.Add(this._nudAlertPopupTime);
			this._tpGeneral.Controls.Add(this._lbAlertPopupTime);
			this._tpGeneral.Controls.Add(this._cbCheckIfDefaultAggregator);
			this._tpGeneral.Controls.Add(this._nudMaxConcurrentConnections);
			this._tpGeneral.Controls.Add(this._lbMaxConcurrentConnections);
			this._tpGeneral.Controls.Add(this._cbListenOnPort5335);
			this._tpGeneral.Controls.Add(this._cbOnItemDelete);
			this._tpGeneral.Controls.Add(this._lbOnItemDelete);
			this._tpGeneral.Controls.Add(this._cbOpenLinksInExternalBrowser);
			this._tpGeneral.Location = new System.Drawing.Point(4, 22);
			this._tpGeneral.Name = "_tpGeneral";
			this._tpGeneral.Size = new System.Drawing.Size(250, 260);
			this._tpGeneral.TabIndex = 0;
			this._tpGeneral.Text = "General";
			// 
			// _nudAlertPopupTime
			// 
			this._nudAlertPopupTime.Location = new System.Drawing.Point(176, 208);
			this._nudAlertPopupTime.Maximum = new System.Decimal(new int[] {
																			   30,
																			   0,
																			   0,
																			   0});
			this._nudAlertPopupTime.Minimum = new System.Decimal(new int[] {
																			   2,
																			   0,
																			   0,
																			   0});
			this._nudAlertPopupTime.Name = "_nudAlertPopupTime";
			this._nudAlertPopupTime.Size = new System.Drawing.Size(56, 20);
			this._nudAlertPopupTime.TabIndex = 11;
			this._nudAlertPopupTime.Value = new System.Decimal(new int[] {
																			 2,
																			 0,
																			 0,
																			 0});
			// 
			// _lbAlertPopupTime
			// 
			this._lbAlertPopupTime.Location = new System.Drawing.Point(16, 208);
			this._lbAlertPopupTime.Name = "_lbAlertPopupTime";
			this._lbAlertPopupTime.Size = new System.Drawing.Size(160, 23);
			this._lbAlertPopupTime.TabIndex = 10;
			this._lbAlertPopupTime.Text = "&Alert popup time in seconds:";
			// 
			// _cbCheckIfDefaultAggregator
			// 
			this._cbCheckIfDefaultAggregator.Location = new System.Drawing.Point(16, 80);
			this._cbCheckIfDefaultAggregator.Name = "_cbCheckIfDefaultAggregator";
			this._cbCheckIfDefaultAggregator.Size = new System.Drawing.Size(224, 32);
			this._cbCheckIfDefaultAggregator.TabIndex = 5;
			this._cbCheckIfDefaultAggregator.Text = "SharpReader should check to see whether it is the default Aggregator";
			// 
			// _nudMaxConcurrentConnections
			// 
			this._nudMaxConcurrentConnections.Location = new System.Drawing.Point(176, 176);
			this._nudMaxConcurrentConnections.Maximum = new System.Decimal(new int[] {
																						 20,
																						 0,
																						 0,
																						 0});
			this._nudMaxConcurrentConnections.Minimum = new System.Decimal(new int[] {
																						 1,
																						 0,
																						 0,
																						 0});
			this._nudMaxConcurrentConnections.Name = "_nudMaxConcurrentConnections";
			this._nudMaxConcurrentConnections.Size = new System.Drawing.Size(56, 20);
			this._nudMaxConcurrentConnections.TabIndex = 9;
			this._nudMaxConcurrentConnections.Value = new System.Decimal(new int[] {
																					   1,
																					   0,
																					   0,
																					   0});
			// 
			// _lbMaxConcurrentConnections
			// 
			this._lbMaxConcurrentConnections.Location = new System.Drawing.Point(16, 176);
			this._lbMaxConcurrentConnections.Name = "_lbMaxConcurrentConnections";
			this._lbMaxConcurrentConnections.Size = new System.Drawing.Size(184, 23);
			this._lbMaxConcurrentConnections.TabIndex = 8;
			this._lbMaxConcurrentConnections.Text = "Max &concurrent connections:";
			// 
			// _cbListenOnPort5335
			// 
			this._cbListenOnPort5335.Location = new System.Drawing.Point(16, 48);
			this._cbListenOnPort5335.Name = "_cbListenOnPort5335";
			this._cbListenOnPort5335.Size = new System.Drawing.Size(224, 24);
			this._cbListenOnPort5335.TabIndex = 4;
			this._cbListenOnPort5335.Text = "Listen for subscriptions on port 5335";
			// 
			// _cbOnItemDelete
			// 
			this._cbOnItemDelete.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbOnItemDelete.Items.AddRange(new object[] {
																 "Down",
																 "Up"});
			this._cbOnItemDelete.Location = new System.Drawing.Point(16, 136);
			this._cbOnItemDelete.Name = "_cbOnItemDelete";
			this._cbOnItemDelete.Size = new System.Drawing.Size(144, 21);
			this._cbOnItemDelete.TabIndex = 7;
			// 
			// _lbOnItemDelete
			// 
			this._lbOnItemDelete.Location = new System.Drawing.Point(16, 120);
			this._lbOnItemDelete.Name = "_lbOnItemDelete";
			this._lbOnItemDelete.Size = new System.Drawing.Size(152, 23);
			this._lbOnItemDelete.TabIndex = 6;
			this._lbOnItemDelete.Text = "&Default move direction:";
			// 
			// _cbOpenLinksInExternalBrowser
			// 
			this._cbOpenLinksInExternalBrowser.Location = new System.Drawing.Point(16, 16);
			this._cbOpenLinksInExternalBrowser.Name = "_cbOpenLinksInExternalBrowser";
			this._cbOpenLinksInExternalBrowser.Size = new System.Drawing.Size(216, 24);
			this._cbOpenLinksInExternalBrowser.TabIndex = 3;
			this._cbOpenLinksInExternalBrowser.Text = "&Open links in external browser";
			// 
			// _tpFont
			// 
			this._tpFont.BackColor = System.Drawing.SystemColors.Control;
			this._tpFont.Controls.Add(this._lbUpdatedItemFont);
			this._tpFont.Controls.Add(this._btnChangeReadFont);
			this._tpFont.Controls.Add(this._lbReadItemFont);
			this._tpFont.Controls.Add(this._lbUnreadItemFont);
			this._tpFont.Location = new System.Drawing.Point(4, 22);
			this._tpFont.Name = "_tpFont";
			this._tpFont.Size = new System.Drawing.Size(250, 260);
			this._tpFont.TabIndex = 2;
			this._tpFont.Text = "Font";
			// 
			// _lbUpdatedItemFont
			// 
			this._lbUpdatedItemFont.Location = new System.Drawing.Point(16, 64);
			this._lbUpdatedItemFont.Name = "_lbUpdatedItemFont";
			this._lbUpdatedItemFont.Size = new System.Drawing.Size(216, 23);
			this._lbUpdatedItemFont.TabIndex = 3;
			this._lbUpdatedItemFont.Text = "Font For Updated Items";
			// 
			// _btnChangeReadFont
			// 
			this._btnChangeReadFont.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnChangeReadFont.Location = new System.Drawing.Point(16, 88);
			this._btnChangeReadFont.Name = "_btnChangeReadFont";
			this._btnChangeReadFont.Size = new System.Drawing.Size(104, 23);
			this._btnChangeReadFont.TabIndex = 2;
			this._btnChangeReadFont.Text = "Change Fonts";
			this._btnChangeReadFont.Click += new System.EventHandler(this.btnChangeReadFont_Click);
			// 
			// _lbReadItemFont
			// 
			this._lbReadItemFont.Location = new System.Drawing.Point(16, 16);
			this._lbReadItemFont.Name = "_lbReadItemFont";
			this._lbReadItemFont.Size = new System.Drawing.Size(216, 23);
			this._lbReadItemFont.TabIndex = 1;
			this._lbReadItemFont.Text = "Font For Read Items";
			// 
			// _lbUnreadItemFont
			// 
			this._lbUnreadItemFont.Location = new System.Drawing.Point(16, 40);
			this._lbUnreadItemFont.Name = "_lbUnreadItemFont";
			this._lbUnreadItemFont.Size = new System.Drawing.Size(216, 23);
			this._lbUnreadItemFont.TabIndex = 0;
			this._lbUnreadItemFont.Text = "Font For Unread Items";
			// 
			// _tpFeedProps
			// 
			this._tpFeedProps.Controls.Add(this.label1);
			this._tpFeedProps.Controls.Add(this._feedProperties);
			this._tpFeedProps.Location = new System.Drawing.Point(4, 22);
			this._tpFeedProps.Name = "_tpFeedProps";
			this._tpFeedProps.Size = new System.Drawing.Size(250, 260);
			this._tpFeedProps.TabIndex = 3;
			this._tpFeedProps.Text = "Feed Properties";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(8, 214);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 40);
			this.label1.TabIndex = 2;
			this.label1.Text = "These properties can be overridden on a per-feed or a per-category basis by openi" +
				"ng the feed properties pane on the main window.";
			// 
			// _feedProperties
			// 
			this._feedProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Bottom)));
			this._feedProperties.CommandsVisibleIfAvailable = true;
			this._feedProperties.LargeButtons = false;
			this._feedProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
			this._feedProperties.Location = new System.Drawing.Point(8, 8);
			this._feedProperties.Name = "_feedProperties";
			this._feedProperties.Size = new System.Drawing.Size(232, 198);
			this._feedProperties.TabIndex = 1;
			this._feedProperties.Text = "PropertyGrid";
			this._feedProperties.ToolbarVisible = false;
			this._feedProperties.ViewBackColor = System.Drawing.SystemColors.Window;
			this._feedProperties.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// _tpProxy
			// 
			this._tpProxy.Controls.Add(this._cbCopyIESettingsOnStartup);
			this._tpProxy.Controls.Add(this._btnUseIESettings);
			this._tpProxy.Controls.Add(this._tbProxyPassword);
			this._tpProxy.Controls.Add(this._tbProxyUserName);
			this._tpProxy.Controls.Add(this._tbProxyPort);
			this._tpProxy.Controls.Add(this._tbProxyAddress);
			this._tpProxy.Controls.Add(this._lbProxyPassword);
			this._tpProxy.Controls.Add(this._lbProxyUserName);
			this._tpProxy.Controls.Add(this._lbProxyPort);
			this._tpProxy.Controls.Add(this._lbProxyAddress);
			this._tpProxy.Controls.Add(this._cbUseProxy);
			this._tpProxy.Location = new System.Drawing.Point(4, 22);
			this._tpProxy.Name = "_tpProxy";
			this._tpProxy.Size = new System.Drawing.Size(250, 260);
			this._tpProxy.TabIndex = 1;
			this._tpProxy.Text = "Proxy";
			// 
			// _cbCopyIESettingsOnStartup
			// 
			this._cbCopyIESettingsOnStartup.Location = new System.Drawing.Point(16, 208);
			this._cbCopyIESettingsOnStartup.Name = "_cbCopyIESettingsOnStartup";
			this._cbCopyIESettingsOnStartup.Size = new System.Drawing.Size(224, 24);
			this._cbCopyIESettingsOnStartup.TabIndex = 12;
			this._cbCopyIESettingsOnStartup.Text = "Always Copy IE Settings On Startup";
			// 
			// _btnUseIESettings
			// 
			this._btnUseIESettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnUseIESettings.Location = new System.Drawing.Point(24, 168);
			this._btnUseIESettings.Name = "_btnUseIESettings";
			this._btnUseIESettings.Size = new System.Drawing.Size(208, 23);
			this._btnUseIESettings.TabIndex = 11;
			this._btnUseIESettings.Text = "Copy &Internet Explorer Proxy Settings";
			this._btnUseIESettings.Click += new System.EventHandler(this.btnUseIESettings_Click);
			// 
			// _tbProxyPassword
			// 
			this._tbProxyPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._tbProxyPassword.Enabled = false;
			this._tbProxyPassword.Location = new System.Drawing.Point(96, 136);
			this._tbProxyPassword.Name = "_tbProxyPassword";
			this._tbProxyPassword.PasswordChar = '*';
			this._tbProxyPassword.Size = new System.Drawing.Size(128, 20);
			this._tbProxyPassword.TabIndex = 8;
			this._tbProxyPassword.Text = "";
			// 
			// _tbProxyUserName
			// 
			this._tbProxyUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._tbProxyUserName.Enabled = false;
			this._tbProxyUserName.Location = new System.Drawing.Point(96, 104);
			this._tbProxyUserName.Name = "_tbProxyUserName";
			this._tbProxyUserName.Size = new System.Drawing.Size(128, 20);
			this._tbProxyUserName.TabIndex = 6;
			this._tbProxyUserName.Text = "";
			// 
			// _tbProxyPort
			// 
			this._tbProxyPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._tbProxyPort.Enabled = false;
			this._tbProxyPort.Location = new System.Drawing.Point(96, 72);
			this._tbProxyPort.Name = "_tbProxyPort";
			this._tbProxyPort.Size = new System.Drawing.Size(128, 20);
			this._tbProxyPort.TabIndex = 4;
			this._tbProxyPort.Text = "";
			this._tbProxyPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbProxyPort_KeyPress);
			// 
			// _tbProxyAddress
			// 
			this._tbProxyAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._tbProxyAddress.Enabled = false;
			this._tbProxyAddress.Location = new System.Drawing.Point(96, 40);
			this._tbProxyAddress.Name = "_tbProxyAddress";
			this._tbProxyAddress.Size = new System.Drawing.Size(128, 20);
			this._tbProxyAddress.TabIndex = 2;
			this._tbProxyAddress.Text = "";
			// 
			// _lbProxyPassword
			// 
			this._lbProxyPassword.Location = new System.Drawing.Point(16, 136);
			this._lbProxyPassword.Name = "_lbProxyPassword";
			this._lbProxyPassword.TabIndex = 7;
			this._lbProxyPassword.Text = "&Password:";
			// 
			// _lbProxyUserName
			// 
			this._lbProxyUserName.Location = new System.Drawing.Point(16, 104);
			this._lbProxyUserName.Name = "_lbProxyUserName";
			this._lbProxyUserName.TabIndex = 5;
			this._lbProxyUserName.Text = "User &name:";
			// 
			// _lbProxyPort
			// 
			this._lbProxyPort.Location = new System.Drawing.Point(16, 72);
			this._lbProxyPort.Name = "_lbProxyPort";
			this._lbProxyPort.TabIndex = 3;
			this._lbProxyPort.Text = "&Port:";
			// 
			// _lbProxyAddress
			// 
			this._lbProxyAddress.Location = new System.Drawing.Point(16, 40);
			this._lbProxyAddress.Name = "_lbProxyAddress";
			this._lbProxyAddress.TabIndex = 1;
			this._lbProxyAddress.Text = "&Address:";
			// 
			// _cbUseProxy
			// 
			this._cbUseProxy.Location = new System.Drawing.Point(16, 8);
			this._cbUseProxy.Name = "_cbUseProxy";
			this._cbUseProxy.Size = new System.Drawing.Size(208, 24);
			this._cbUseProxy.TabIndex = 0;
			this._cbUseProxy.Text = "&Use a proxy server";
			this._cbUseProxy.CheckedChanged += new System.EventHandler(this.cbUseProxy_CheckedChanged);
			// 
			// _btnOK
			// 
			this._btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnOK.Location = new System.Drawing.Point(104, 310);
			this._btnOK.Name = "_btnOK";
			this._btnOK.TabIndex = 1;
			this._btnOK.Text = "OK";
			this._btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnCancel.Location = new System.Drawing.Point(192, 310);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 2;
			this._btnCancel.Text = "Cancel";
			// 
			// _fontDialog
			// 
			this._fontDialog.ShowEffects = false;
			// 
			// SettingsForm
			// 
			this.AcceptButton = this._btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 342);
			this.ControlBox = false;
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._tabControl);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowInTaskbar = false;
			this.Text = "SharpReader Options";
			this._tabControl.ResumeLayout(false);
			this._tpGeneral.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._nudAlertPopupTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._nudMaxConcurrentConnections)).EndInit();
			this._tpFont.ResumeLayout(false);
			this._tpFeedProps.ResumeLayout(false);
			this._tpProxy.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// A port that is not a number up to 65535 keeps the dialog open, before any value is written.
			int port;
			// NumberStyles.None rejects signs and spaces, so "-1" and " 80" fail to parse, while
			// "70000" parses but exceeds IPEndPoint.MaxPort (65535); an empty box and an unchecked
			// proxy both skip the check.
			if (_cbUseProxy.Checked && _tbProxyPort.Text.Length > 0
				&& (!Int32.TryParse(_tbProxyPort.Text, System.Globalization.NumberStyles.None, null, out port) || port > IPEndPoint.MaxPort))
			{
				MessageBox.Show(this, "The proxy port must be a number from 0 to " + IPEndPoint.MaxPort + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// The Proxy tab is brought forward so the focused port box is visible.
				_tabControl.SelectedTab = _tpProxy;
				_tbProxyPort.Focus();
				return;
			}

			_appSettings.OpenLinksInExternalBrowser = _cbOpenLinksInExternalBrowser.Checked;
			_appSettings.CheckIfDefaultAggregator = _cbCheckIfDefaultAggregator.Checked;
			_appSettings.ListenOnPort5335 = _cbListenOnPort5335.Checked;
			// Reverse of the constructor mapping, which relies on the same item order.
			_appSettings.GoOnDelete = (MoveType)_cbOnItemDelete.SelectedIndex;
			_appSettings.FontWrapper = _fontWrapper;
			_appSettings.CopyIEProxySettingsOnStartup = _cbCopyIESettingsOnStartup.Checked;

			if(_cbUseProxy.Checked)
			{
				// A fresh wrapper replaces any earlier proxy object on each OK.
				ProxySettingsWrapper proxyWrapper = new ProxySettingsWrapper();
				proxyWrapper.Server = _tbProxyAddress.Text;
				// An empty port box is stored as port 0.
				if(_tbProxyPort.Text.Length == 0)
					proxyWrapper.Port = 0;
				else
					proxyWrapper.Port = Convert.ToInt32(_tbProxyPort.Text);
				proxyWrapper.UserName = _tbProxyUserName.Text;
				proxyWrapper.Password = _tbProxyPassword.Text;

				_appSettings.Proxy = proxyWrapper;
			}
			else
				_appSettings.Proxy = null;

			// The controls' ranges bound these values to 1 to 20 and 2 to 30.
			_appSettings.MaxConcurrentConnections = (int)_nudMaxConcurrentConnections.Value;
			_appSettings.AlertPopupTime = (int)_nudAlertPopupTime.Value;
			// Feed property edits reach the settings only here, so they are dropped on Cancel.
			_categoryProperties.ApplyChanges();

			// The OK button has no DialogResult of its own, so the dialog closes only after every
			// value above has been written.
			DialogResult = DialogResult.OK;
		}

		// only allow digits to be entered
		private void tbProxyPort_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Backspace must pass or typed digits could not be erased.
			if(e.KeyChar < '0' || e.KeyChar > '9')
				if(e.KeyChar != '\b') // backspace
					e.Handled = true;
		}

		// get IE's proxy settings
		private void btnUseIESettings_Click(object sender, System.EventArgs e)
		{
			// Reads the system default proxy settings used by Internet Explorer.
			WebProxy defaultProxy = WebProxy.GetDefaultProxy();
			// A null Address means the browser has no proxy configured, so the proxy is switched
			// off and the fields are cleared.
			if(defaultProxy == null || defaultProxy.Address == null)
			{
				// no proxy settings
				_cbUseProxy.Checked = false;
				_tbProxyAddress.Text = "";
				_tbProxyPort.Text = "";
				_tbProxyUserName.Text = "";
				_tbProxyPassword.Text = "";
			}
			else
			{
				// copy the proxy
				_cbUseProxy.Checked = true;
				// Only the host and port are copied, and the user name and password boxes keep
				// whatever they held.
				_tbProxyAddress.Text = defaultProxy.Address.Host;
				_tbProxyPort.Text = defaultProxy.Address.Port.ToString();
			}
		}

		// toggle enabledness of proxy controls when use proxy settings is toggled
		private void cbUseProxy_CheckedChanged(object sender, System.EventArgs e)
		{
			// The labels are toggled with their boxes so the whole proxy group looks disabled
			// together.
			bool tfEnabled = _cbUseProxy.Checked;
			_lbProxyAddress.Enabled = tfEnabled;
			_tbProxyAddress.Enabled = tfEnabled;
			_lbProxyPort.Enabled = tfEnabled;
			_tbProxyPort.Enabled = tfEnabled;
			_lbProxyUserName.Enabled = tfEnabled;
			_tbProxyUserName.Enabled = tfEnabled;
			_lbProxyPassword.Enabled = tfEnabled;
			_tbProxyPassword.Enabled = tfEnabled;
		}

		// change the item fonts
		private void btnChangeReadFont_Click(object sender, System.EventArgs e)
		{
			// The dialog opens on the current font, and nothing changes if it is cancelled.
			_fontDialog.Font = _fontWrapper.Font;
			if(_fontDialog.ShowDialog() == DialogResult.OK)
			{
				// Only the dialog-local wrapper changes; the saved settings keep their font until
				// OK.
				_fontWrapper.Font = _fontDialog.Font;
				
				_lbReadItemFont.Font = _fontWrapper.Font;
				_lbUnreadItemFont.Font = _fontWrapper.BoldFont;
				_lbUpdatedItemFont.Font = _fontWrapper.ItalicFont;
			}
		}
	}
}
