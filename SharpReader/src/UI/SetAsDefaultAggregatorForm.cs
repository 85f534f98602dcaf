/*
 * Modal yes/no prompt asking whether to make SharpReader the default aggregator. Enter maps to Yes
 * and Escape to No, and there is no close box, so the dialog result is always Yes or No.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SharpReader.UI {
    public class SetAsDefaultAggregatorForm : System.Windows.Forms.Form {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkAtStartup;
        private System.Windows.Forms.Button _btYes;
        private System.Windows.Forms.Button _btNo;

        /// <summary>
        /// Mirrors the checkbox, which starts checked, so the user's choice can be read after the
        /// dialog closes.
        /// </summary>
        public bool CheckIfDefaultAggregator {
            get { return checkAtStartup.Checked; }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SetAsDefaultAggregatorForm() {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // The designer container is released only on explicit disposal, while base.Dispose
            // disposes the child controls.
            if (disposing) if (components != null) components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.checkAtStartup = new System.Windows.Forms.CheckBox();
            this._btYes = new System.Windows.Forms.Button();
            this._btNo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(400, 32);
            this.label1.TabIndex = 0;
            this.label1.Text = "SharpReader is not currently set as your default Aggregator. Would you like to ma" +
                "ke it your default Aggregator?";
            // 
            // checkAtStartup
            // 
            this.checkAtStartup.Checked = true;
            this.checkAtStartup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkAtStartup.Location = new System.Drawing.Point(16, 56);
            this.checkAtStartup.Name = "checkAtStartup";
            this.checkAtStartup.Size = new System.Drawing.Size(208, 24);
            this.checkAtStartup.TabIndex = 1;
            this.checkAtStartup.Text = "Check at startup next time, too.";
            // 
            // _btYes
            // 
            this._btYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this._btYes.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._btYes.Location = new System.Drawing.Point(128, 88);
            this._btYes.Name = "_btYes";
            this._btYes.TabIndex = 2;
            this._btYes.Text = "&Yes";
            // 
            // _btNo
            // 
            this._btNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this._btNo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._btNo.Location = new System.Drawing.Point(240, 88);
            this._btNo.Name = "_btNo";
            this._btNo.TabIndex = 3;
            this._btNo.Text = "&No";
            // 
            // SetAsDefaultAggregatorForm
            // 
            this.AcceptButton = this._btYes;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btNo;
            this.ClientSize = new System.Drawing.Size(432, 128);
            this.ControlBox = false;
            this.Controls.Add(this._btNo);
            this.Controls.Add(this._btYes);
            this.Controls.Add(this.checkAtStartup);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetAsDefaultAggregatorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SharpReader";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
