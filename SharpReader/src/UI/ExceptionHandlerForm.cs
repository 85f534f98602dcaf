/*
 * Shows a modal error dialog for an unexpected exception and lets the user continue, quit, or send
 * a report. The constructor logs the exception through log4net and shows its message. The OK and
 * exit buttons only set DialogResult, to OK or Abort, and the caller decides what to do with that
 * result. The report link builds a mailto URL whose body holds the product version, OS and CLR
 * versions, any native Win32 error code and the full exception text, then passes it to
 * ShellOpener.Open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using log4net;

using SharpReader.Log;

namespace SharpReader.UI {
	public class ExceptionHandlerForm : System.Windows.Forms.Form {
		private System.Exception _exception;
		private System.Windows.Forms.Button _btOK;
		private System.Windows.Forms.Button _btExitApplication;
		private System.Windows.Forms.LinkLabel _llSendErrorReport;
		private System.Windows.Forms.Label _lbExceptionMessage;
		private System.Windows.Forms.Label _lbUnexpError;
		private System.ComponentModel.Container components = null;

		public ExceptionHandlerForm(System.Exception exception)
		{
			InitializeComponent();

			_exception = exception;

			// Logging happens in the constructor, so the exception is recorded even if the form is
			// never shown.
			_logger.Error("Unhandled exception: ", _exception);

			_lbExceptionMessage.Text = _exception.Message;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExceptionHandlerForm));
			this._btOK = new System.Windows.Forms.Button();
			this._btExitApplication = new System.Windows.Forms.Button();
			this._lbUnexpError = new System.Windows.Forms.Label();
			this._llSendErrorReport = new System.Windows.Forms.LinkLabel();
			this._lbExceptionMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _btOK
			// 
			this._btOK.Location = new System.Drawing.Point(16, 120);
			this._btOK.Name = "_btOK";
			this._btOK.TabIndex = 0;
			this._btOK.Text = "OK";
			this._btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// _btExitApplication
			// 
			this._btExitApplication.Location = new System.Drawing.Point(112, 120);
			this._btExitApplication.Name = "_btExitApplication";
			this._btExitApplication.Size = new System.Drawing.Size(120, 23);
			this._btExitApplication.TabIndex = 1;
			this._btExitApplication.Text = "Exit SharpReader";
			this._btExitApplication.Click += new System.EventHandler(this.btExitApplication_Click);
			// 
			// _lbUnexpError
			// 
			this._lbUnexpError.Location = new System.Drawing.Point(24, 16);
			this._lbUnexpError.Name = "_lbUnexpError";
			this._lbUnexpError.Size = new System.Drawing.Size(280, 23);
			this._lbUnexpError.TabIndex = 2;
			this._lbUnexpError.Text = "An unexpected error occured:";
			// 
			// _llSendErrorReport
			// 
			this._llSendErrorReport.Location = new System.Drawing.Point(16, 80);
			this._llSendErrorReport.Name = "_llSendErrorReport";
			this._llSendErrorReport.TabIndex = 3;
			this._llSendErrorReport.TabStop = true;
			this._llSendErrorReport.Text = "Send Error Report";
			this._llSendErrorReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._llSendErrorReport_LinkClicked);
			// 
			// _lbExceptionMessage
			// 
			this._lbExceptionMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lbExceptionMessage.Location = new System.Drawing.Point(24, 40);
			this._lbExceptionMessage.Name = "_lbExceptionMessage";
			this._lbExceptionMessage.Size = new System.Drawing.Size(280, 32);
			this._lbExceptionMessage.TabIndex = 6;
			// 
			// ExceptionHandlerForm
			// 
			this.AcceptButton = this._btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 160);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._lbExceptionMessage,
																		  this._llSendErrorReport,
																		  this._lbUnexpError,
																		  this._btExitApplication,
																		  this._btOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ExceptionHandlerForm";
			this.ShowInTaskbar = false;
			this.Text = "Error";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The logger is keyed by the declaring type, which reflection finds from the current
		/// method.
		/// </summary>
		private static readonly ILog _logger = LogWrapper.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		
		private void btExitApplication_Click(object sender, System.EventArgs e)
		{
			// Abort, not OK, is how the caller tells a request to quit from a plain dismissal;
			// setting DialogResult closes a modal form.
			DialogResult = DialogResult.Abort;
		}

		private void btOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void _llSendErrorReport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			System.ComponentModel.Win32Exception win32Exc = _exception as Win32Exception;

			string subject = "SharpReader Bug: " + _exception.Message;

			string body = 
				"An unexpected error occurred in SharpReader when I was doing the following:\n\n" +
				"   <<PLEASE DESCRIBE WHAT YOU WERE DOING WHEN THE ERROR OCCURRED>>\n\n" +
				Application.ProductName + " v" + Application.ProductVersion + 
				"\n\nOS = " + Environment.OSVersion + 
				"\n\n.NET CLR " + Environment.Version + "\n\n" + 
				(win32Exc == null ? "" : "NativeErrorCode = " + win32Exc.NativeErrorCode + "\n\n") + 
				_exception;

			// UrlEncode turns spaces into '+', which mailto URLs do not read as spaces, so each
			// '+' is rewritten as %20; a literal plus has already been encoded as %2B and is
			// unaffected.
			string mailtoUrl = "mailto:bugreports@feedreader.example?subject=" + 
				System.Web.HttpUtility.UrlEncode(subject).Replace("+", "%20") +
				"&body=" + 
				System.Web.HttpUtility.UrlEncode(body).Replace("+", "%20");
			
			SharpReader.Util.ShellOpener.Open(mailtoUrl);
		}

	}
}
