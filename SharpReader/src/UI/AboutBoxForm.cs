/*
 * Builds the About dialog. The designer method creates and places the controls with placeholder
 * texts. The constructor then replaces those texts with values read at runtime from the assembly
 * attributes, the application and the CLR, and turns parts of the link labels into links. Each
 * link stores its target as LinkData, and all five link labels share one LinkClicked handler that
 * passes that target to the shell opener.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SharpReader.UI
{
	/// <summary>
	/// About box for SharpReader
	/// </summary>
	public class AboutBoxForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox _appIcon;
		private System.Windows.Forms.Button _btOK;
		private System.Windows.Forms.Label _lbAppNameAndVersion;
		private System.Windows.Forms.Label _lbDotNetVersion;
		private System.Windows.Forms.LinkLabel _llCopyright;
		private System.Windows.Forms.LinkLabel _llEmail;
		private System.Windows.Forms.Label _lbCredits;
        private System.Windows.Forms.LinkLabel _llGenghis;
		private System.Windows.Forms.LinkLabel _llSharpZipLib;
        private System.Windows.Forms.LinkLabel _llLog4Net;
		/// <summary>
		/// Designer container for non-control components. It is never assigned in this class, so it
		/// stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public AboutBoxForm()
		{
			// This must run first: the steps below read and overwrite controls that are null until
			// InitializeComponent creates them.
			InitializeComponent();

            // Initialize the labels
            System.Reflection.AssemblyConfigurationAttribute configAttribute = (System.Reflection.AssemblyConfigurationAttribute)
                GetType().Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyConfigurationAttribute), true)[0];

            // Indexing [0] requires the assembly to carry an AssemblyConfigurationAttribute, or
            // this throws. Its text is appended straight after the version with no separator.
            _lbAppNameAndVersion.Text = Application.ProductName + " v" + Application.ProductVersion + configAttribute.Configuration;

            System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)
                GetType().Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), true)[0];

            _llCopyright.Text = copyrightAttribute.Copyright;
            // The link is added only if the attribute's text contains this name; otherwise the
            // label shows as plain text.
            setLinkLabelLink(_llCopyright, "Jon Doe", "http://www.author.example/weblog/");

            string body = "If this email is a about a problem you are experiencing with " + 
                "SharpReader, please attach the files \"SharpReader.log\" and \"SharpReader.log.1\" " + 
                "(which can be found in your \"" + SharpReader.Settings.AppSettings.APP_DATA_PATH + "\" directory) to this message - thank you.";

            // UrlEncode turns spaces into "+", which a mailto URL would show literally, so each
            // "+" becomes "%20". A literal "+" is already encoded as "%2B" and is not affected.
            string mailtoHref = "mailto:" + _llEmail.Text +
                "?subject=" + System.Web.HttpUtility.UrlEncode(_lbAppNameAndVersion.Text).Replace("+","%20") +
                "&body=" + System.Web.HttpUtility.UrlEncode(body).Replace("+","%20");

            // The whole address is the link text, so the entire label becomes the mailto link.
            setLinkLabelLink(_llEmail, _llEmail.Text, mailtoHref);
            setLinkLabelLink(_llGenghis, "http://www.genghisgroup.com/", "http://www.genghisgroup.com/");
            setLinkLabelLink(_llLog4Net, "log4net", "http://sourceforge.net/projects/log4net/");
            // For example, the log4net label's text "log4net Logging framework for .NET" yields
            // start 0 and length 7, so only the first word becomes clickable.
            setLinkLabelLink(_llSharpZipLib, "#ziplib", "http://www.icsharpcode.net/OpenSource/SharpZipLib/Default.aspx");

            _lbDotNetVersion.Text = ".NET CLR " + System.Environment.Version;

            // Replaces the resource image set by the designer with the form's own icon, so the
            // picture matches the window icon.
            _appIcon.Image = this.Icon.ToBitmap();
        }

        /// <summary>
        /// Links only the first occurrence of linkText. If the label text doesn't contain it, no
        /// link is added and nothing is reported.
        /// </summary>
        private void setLinkLabelLink(LinkLabel linkLabel, string linkText, string url)
        {
            int linkStart;

            // IndexOf here is a case-sensitive, culture-aware search. The link length is always
            // linkText.Length, counted from the match.
            if ((linkStart = linkLabel.Text.IndexOf(linkText)) >= 0)
                linkLabel.Links.Add(linkStart, linkText.Length, url);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When disposing is false, the call comes from the finalizer, and managed components
			// must not be touched, so only the base cleanup runs.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutBoxForm));
            this._appIcon = new System.Windows.Forms.PictureBox();
            this._btOK = new System.Windows.Forms.Button();
            this._lbAppNameAndVersion = new System.Windows.Forms.Label();
            this._llCopyright = new System.Windows.Forms.LinkLabel();
            this._lbDotNetVersion = new System.Windows.Forms.Label();
            this._llEmail = new System.Windows.Forms.LinkLabel();
            this._lbCredits = new System.Windows.Forms.Label();
            this._llGenghis = new System.Windows.Forms.LinkLabel();
            this._llSharpZipLib = new System.Windows.Forms.LinkLabel();
            this._llLog4Net = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // _appIcon
            // 
            this._appIcon.BackColor = System.Drawing.Color.Transparent;
            this._appIcon.Image = ((System.Drawing.Image)(resources.GetObject("_appIcon.Image")));
            this._appIcon.Location = new System.Drawing.Point(16, 16);
            this._appIcon.Name = "_appIcon";
            this._appIcon.Size = new System.Drawing.Size(32, 32);
            this._appIcon.TabIndex = 0;
            this._appIcon.TabStop = false;
            // 
            // _btOK
            // 
            this._btOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btOK.Location = new System.Drawing.Point(188, 184);
            this._btOK.Name = "_btOK";
            this._btOK.TabIndex = 1;
            this._btOK.Text = "OK";
            this._btOK.Click += new System.EventHandler(this._btOK_Click);
            // 
            // _lbAppNameAndVersion
            // 
            this._lbAppNameAndVersion.Location = new System.Drawing.Point(64, 16);
            this._lbAppNameAndVersion.Name = "_lbAppNameAndVersion";
            this._lbAppNameAndVersion.Size = new System.Drawing.Size(216, 23);
            this._lbAppNameAndVersion.TabIndex = 2;
            this._lbAppNameAndVersion.Text = "SharpReader v?.?.?.?";
            // 
            // _llCopyright
            // 
            this._llCopyright.Location = new System.Drawing.Point(64, 32);
            this._llCopyright.Name = "_llCopyright";
            this._llCopyright.Size = new System.Drawing.Size(216, 23);
            this._llCopyright.TabIndex = 4;
            this._llCopyright.TabStop = true;
            this._llCopyright.Text = "(c) copyright 2003 Jon Doe";
            this._llCopyright.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // _lbDotNetVersion
            // 
            this._lbDotNetVersion.Location = new System.Drawing.Point(64, 72);
            this._lbDotNetVersion.Name = "_lbDotNetVersion";
            this._lbDotNetVersion.Size = new System.Drawing.Size(216, 23);
            this._lbDotNetVersion.TabIndex = 5;
            this._lbDotNetVersion.Text = ".NET CLR v?.?.?.?";
            // 
            // _llEmail
            // 
            this._llEmail.Location = new System.Drawing.Point(64, 48);
            this._llEmail.Name = "_llEmail";
            this._llEmail.Size = new System.Drawing.Size(208, 23);
            this._llEmail.TabIndex = 6;
            this._llEmail.TabStop = true;
            this._llEmail.Text = "sharpreader@author.example";
            this._llEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // _lbCredits
            // 
            this._lbCredits.Location = new System.Drawing.Point(16, 104);
            this._lbCredits.Name = "_lbCredits";
            this._lbCredits.Size = new System.Drawing.Size(56, 23);
            this._lbCredits.TabIndex = 7;
            this._lbCredits.Text = "Credits:";
            // 
            // _llGenghis
            // 
            this._llGenghis.AutoSize = true;
            this._llGenghis.Location = new System.Drawing.Point(32, 152);
            this._llGenghis.Name = "_llGenghis";
            this._llGenghis.Size = new System.Drawing.Size(417, 16);
            this._llGenghis.TabIndex = 8;
            this._llGenghis.TabStop = true;
            this._llGenghis.Text = "Portions copyright 2002-2004 The Genghis Group (http://www.genghisgroup.com/)";
            this._llGenghis.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // _llSharpZipLib
            // 
            this._llSharpZipLib.AutoSize = true;
            this._llSharpZipLib.Location = new System.Drawing.Point(32, 136);
            this._llSharpZipLib.Name = "_llSharpZipLib";
            this._llSharpZipLib.Size = new System.Drawing.Size(114, 16);
            this._llSharpZipLib.TabIndex = 9;
            this._llSharpZipLib.TabStop = true;
            this._llSharpZipLib.Text = "Sam Porter (#ziplib)";
            this._llSharpZipLib.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // _llLog4Net
            // 
            this._llLog4Net.AutoSize = true;
            this._llLog4Net.Location = new System.Drawing.Point(32, 120);
            this._llLog4Net.Name = "_llLog4Net";
            this._llLog4Net.Size = new System.Drawing.Size(186, 16);
            this._llLog4Net.TabIndex = 10;
            this._llLog4Net.TabStop = true;
            this._llLog4Net.Text = "log4net Logging framework for .NET";
            this._llLog4Net.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // AboutBoxForm
            // 
            this.AcceptButton = this._btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(450, 224);
            this.ControlBox = false;
            this.Controls.Add(this._btOK);
            this.Controls.Add(this._llSharpZipLib);
            this.Controls.Add(this._llLog4Net);
            this.Controls.Add(this._llGenghis);
            this.Controls.Add(this._lbCredits);
            this.Controls.Add(this._llEmail);
            this.Controls.Add(this._lbDotNetVersion);
            this.Controls.Add(this._llCopyright);
            this.Controls.Add(this._lbAppNameAndVersion);
            this.Controls.Add(this._appIcon);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBoxForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About SharpReader";
            this.ResumeLayout(false);

        }
		#endregion

        private void _btOK_Click(object sender, System.EventArgs e)
        {
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData holds the URL or mailto href given to setLinkLabelLink. The shell's opener
            // hands it to the default handler.
            SharpReader.Util.ShellOpener.Open(e.Link.LinkData.ToString());
        }
    }
}
