/*
 * Modal dialog that collects a user name and password. Its OK and Cancel buttons set the
 * DialogResult and are registered as the accept and cancel buttons, so Enter and Esc also close
 * it. The caller reads UserName and Password after the dialog closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SharpReader.UI
{
	/// <summary>
	/// Dialog that asks for a user name and password.
	/// </summary>
	public class AuthenticationForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button _btOK;
        private System.Windows.Forms.Label _lbUserName;
        private System.Windows.Forms.Label _lbPassword;
        private System.Windows.Forms.TextBox _tbUserName;
        private System.Windows.Forms.TextBox _tbPassword;
        private System.Windows.Forms.Button _btCancel;
		private System.ComponentModel.Container components = null;

		public AuthenticationForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container stays null unless the designer adds components, hence the
			// null check.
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AuthenticationForm));
            this._lbUserName = new System.Windows.Forms.Label();
            this._lbPassword = new System.Windows.Forms.Label();
            this._tbUserName = new System.Windows.Forms.TextBox();
            this._tbPassword = new System.Windows.Forms.TextBox();
            this._btOK = new System.Windows.Forms.Button();
            this._btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lbUserName
            // 
            this._lbUserName.Location = new System.Drawing.Point(16, 16);
            this._lbUserName.Name = "_lbUserName";
            this._lbUserName.TabIndex = 0;
            this._lbUserName.Text = "User name:";
            // 
            // _lbPassword
            // 
            this._lbPassword.Location = new System.Drawing.Point(16, 56);
            this._lbPassword.Name = "_lbPassword";
            this._lbPassword.TabIndex = 1;
            this._lbPassword.Text = "Password:";
            // 
            // _tbUserName
            // 
            this._tbUserName.Location = new System.Drawing.Point(120, 16);
            this._tbUserName.Name = "_tbUserName";
            this._tbUserName.Size = new System.Drawing.Size(152, 20);
            this._tbUserName.TabIndex = 2;
            this._tbUserName.Text = "";
            // 
            // _tbPassword
            // 
            this._tbPassword.Location = new System.Drawing.Point(120, 56);
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.PasswordChar = '*';
            this._tbPassword.Size = new System.Drawing.Size(152, 20);
            this._tbPassword.TabIndex = 3;
            this._tbPassword.Text = "";
            // 
            // _btOK
            // 
            this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btOK.Location = new System.Drawing.Point(112, 96);
            this._btOK.Name = "_btOK";
            this._btOK.TabIndex = 4;
            this._btOK.Text = "OK";
            // 
            // _btCancel
            // 
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btCancel.Location = new System.Drawing.Point(200, 96);
            this._btCancel.Name = "_btCancel";
            this._btCancel.TabIndex = 5;
            this._btCancel.Text = "Cancel";
            // 
            // AuthenticationForm
            // 
            this.AcceptButton = this._btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btCancel;
            this.ClientSize = new System.Drawing.Size(292, 134);
            this.ControlBox = false;
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOK);
            this.Controls.Add(this._tbPassword);
            this.Controls.Add(this._tbUserName);
            this.Controls.Add(this._lbPassword);
            this.Controls.Add(this._lbUserName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthenticationForm";
            this.ShowInTaskbar = false;
            this.Text = "Connect to";
            this.ResumeLayout(false);

        }
		#endregion

        public string UserName
        {
            get
            {
                // An empty box yields null rather than "", so callers can test for missing
                // credentials with a null check.
                return _tbUserName.Text.Length == 0 ? null : _tbUserName.Text;
            }
        }

        public string Password
        {
            get
            {
                // The same rule applies as for UserName: empty text becomes null.
                return _tbPassword.Text.Length == 0 ? null : _tbPassword.Text;
            }
        }
    }
}
