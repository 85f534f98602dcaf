/*
 * Dialog asking for a feed address and whether to subscribe to it. The OK and Cancel buttons close
 * it through their DialogResult settings and also answer Enter and Escape; after it closes the
 * caller reads RssUrl and SubscribeToFeed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SharpReader.UI {
	public class OpenFeedForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label _lbTypeUrl;
		private System.Windows.Forms.TextBox _tbRssUrl;
		private System.Windows.Forms.CheckBox _cbSubscribeToFeed;
		private System.Windows.Forms.Button _btOK;
		private System.Windows.Forms.Button _btCancel;
		private System.ComponentModel.Container components = null;

		public OpenFeedForm() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Returns the text box content as typed, with no trimming or checking.
		/// </summary>
		public string RssUrl {
			get { return _tbRssUrl.Text; }
		}

		public bool SubscribeToFeed {
			get { return _cbSubscribeToFeed.Checked; }
		}


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OpenFeedForm));
			this._lbTypeUrl = new System.Windows.Forms.Label();
			this._tbRssUrl = new System.Windows.Forms.TextBox();
			this._cbSubscribeToFeed = new System.Windows.Forms.CheckBox();
			this._btOK = new System.Windows.Forms.Button();
			this._btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lbTypeUrl
			// 
			this._lbTypeUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._lbTypeUrl.Location = new System.Drawing.Point(16, 8);
			this._lbTypeUrl.Name = "_lbTypeUrl";
			this._lbTypeUrl.Size = new System.Drawing.Size(344, 32);
			this._lbTypeUrl.TabIndex = 0;
			this._lbTypeUrl.Text = "Type the Internet Address of a RSS Feed, and SharpReader will open it for you:";
			// 
			// _tbRssUrl
			// 
			this._tbRssUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._tbRssUrl.Location = new System.Drawing.Point(16, 48);
			this._tbRssUrl.Name = "_tbRssUrl";
			this._tbRssUrl.Size = new System.Drawing.Size(344, 20);
			this._tbRssUrl.TabIndex = 1;
			this._tbRssUrl.Text = "";
			// 
			// _cbSubscribeToFeed
			// 
			this._cbSubscribeToFeed.Location = new System.Drawing.Point(16, 80);
			this._cbSubscribeToFeed.Name = "_cbSubscribeToFeed";
			this._cbSubscribeToFeed.Size = new System.Drawing.Size(144, 24);
			this._cbSubscribeToFeed.TabIndex = 2;
			this._cbSubscribeToFeed.Text = "&Subscribe to feed";
			// 
			// _btOK
			// 
			this._btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btOK.Location = new System.Drawing.Point(192, 88);
			this._btOK.Name = "_btOK";
			this._btOK.TabIndex = 3;
			this._btOK.Text = "OK";
			// 
			// _btCancel
			// 
			this._btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btCancel.Location = new System.Drawing.Point(280, 88);
			this._btCancel.Name = "_btCancel";
			this._btCancel.TabIndex = 4;
			this._btCancel.Text = "Cancel";
			// 
			// OpenFeedForm
			// 
			this.AcceptButton = this._btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._btCancel;
			this.ClientSize = new System.Drawing.Size(376, 126);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this._btCancel,
																		   this._btOK,
																		   this._cbSubscribeToFeed,
																		   this._tbRssUrl,
																		   this._lbTypeUrl});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OpenFeedForm";
			this.ShowInTaskbar = false;
			this.Text = "Open";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
