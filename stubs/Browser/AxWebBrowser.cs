// Stand-in for the Internet Explorer browser control (AxSHDocVw.AxWebBrowser, its
// SHDocVw.DWebBrowserEvents sink and the mshtml document types), a renderer that Mono lacks.
// Only the members the main window calls. It is a plain control: it loads the URL it is sent
// (the page server on 127.0.0.1 for the current item), shows the page's text without rendering
// it, and raises the events the window hooks. Scripts do not run.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace SHDocVw {
	/// <summary>
	/// The browser's event sink, registered through the connection point of GetOcx().
	/// </summary>
	public interface DWebBrowserEvents {
		void BeforeNavigate(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel);
		void PropertyChange(string property);
		void NavigateComplete(string url);
		void WindowActivate();
		void FrameBeforeNavigate(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel);
	}
}

namespace mshtml {
	public interface IHTMLDocument2 {
		object body { get; }
		IHTMLWindow2 parentWindow { get; }
	}

	public interface IHTMLElement2 {
		int scrollTop { get; set; }
		void focus();
	}

	public interface IHTMLWindow2 {
		object execScript(string code, string language);
	}
}

namespace AxSHDocVw {
	public class DWebBrowserEvents2_StatusTextChangeEvent {
		public string text;
		public DWebBrowserEvents2_StatusTextChangeEvent(string text) { this.text = text; }
	}

	public class DWebBrowserEvents2_WindowClosingEvent {
		public bool isChildWindow;
		public bool cancel;
		public DWebBrowserEvents2_WindowClosingEvent(bool isChildWindow, bool cancel) { this.isChildWindow = isChildWindow; this.cancel = cancel; }
	}

	public class DWebBrowserEvents2_DocumentCompleteEvent {
		public object pDisp;
		public object uRL;
		public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
	}

	public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(object sender, DWebBrowserEvents2_StatusTextChangeEvent e);
	public delegate void DWebBrowserEvents2_WindowClosingEventHandler(object sender, DWebBrowserEvents2_WindowClosingEvent e);
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public class AxWebBrowser : Panel, ISupportInitialize {
		public event DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;
		public event DWebBrowserEvents2_WindowClosingEventHandler WindowClosing;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		private readonly Label _text = new Label();
		private readonly ConnectionPoint _events = new ConnectionPoint();
		private Page _document;
		private string _locationUrl = "";
		private int _navigation;

		public AxWebBrowser() {
			AutoScroll = true;
			BackColor = SystemColors.Window;
			_text.AutoSize = true;
			_text.Location = new Point(4, 4);
			Controls.Add(_text);
		}

		public void BeginInit() { }
		public void EndInit() { }

		/// <summary>State of the ActiveX control; nothing to restore here.</summary>
		[Browsable(false)]
		public AxHost.State OcxState { get { return null; } set { } }

		public string LocationURL { get { return _locationUrl; } }

		/// <summary>The loaded page, or null before the first page is loaded.</summary>
		public object Document { get { return _document; } }

		/// <summary>The control's connection point container, where the event sink is registered.</summary>
		public object GetOcx() { return _events; }

		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers) {
			bool cancel = false;
			object data = postData;
			if (_events.Sink != null)
				_events.Sink.BeforeNavigate(url, 0, "", ref data, "", ref cancel);
			if (cancel) return;
			int navigation = Interlocked.Increment(ref _navigation);
			RaiseStatusText("Opening " + url + "...");
			ThreadPool.QueueUserWorkItem(delegate { Load(url, navigation); });
		}

		public void Navigate2(ref object url, ref object flags, ref object targetFrameName, ref object postData, ref object headers) {
			Navigate((string)url, ref flags, ref targetFrameName, ref postData, ref headers);
		}

		private void Load(string url, int navigation) {
			string html;
			try {
				if (url == "about:blank") {
					html = "";
				} else {
					using (WebClient client = new WebClient()) {
						if (new Uri(url).IsLoopback) client.Proxy = null;
						client.Encoding = System.Text.Encoding.UTF8;
						html = client.DownloadString(url);
					}
				}
			} catch (Exception e) {
				html = e.Message;
			}
			try {
				BeginInvoke(new MethodInvoker(delegate { Show(url, html, navigation); }));
			} catch (InvalidOperationException) {
				// the control was closed meanwhile
			}
		}

		private void Show(string url, string html, int navigation) {
			if (navigation != _navigation) return;
			_locationUrl = url;
			_document = new Page(this);
			_text.MaximumSize = new Size(Math.Max(ClientSize.Width - 8, 16), 0);
			_text.Text = PageText(html);
			AutoScrollPosition = Point.Empty;
			if (_events.Sink != null)
				_events.Sink.NavigateComplete(url);
			RaiseStatusText("Done");
			if (DocumentComplete != null)
				DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(this, url));
		}

		/// <summary>The text of a page: no head, scripts or tags; line breaks where blocks end.</summary>
		private static string PageText(string html) {
			string text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<(br|p|div|tr|hr|li|h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", "");
			text = Regex.Replace(text, @"[ \t\r]+", " ");
			text = Regex.Replace(text, @"\s*\n\s*", "\n");
			return WebUtility.HtmlDecode(text).Trim();
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			_text.MaximumSize = new Size(Math.Max(ClientSize.Width - 8, 16), 0);
		}

		private void RaiseStatusText(string text) {
			if (StatusTextChange != null)
				StatusTextChange(this, new DWebBrowserEvents2_StatusTextChangeEvent(text));
		}

		/// <summary>The shown page as the form reads it: its body scrolls and takes the focus.</summary>
		private class Page : mshtml.IHTMLDocument2, mshtml.IHTMLElement2, mshtml.IHTMLWindow2 {
			private readonly AxWebBrowser _browser;
			public Page(AxWebBrowser browser) { _browser = browser; }
			public object body { get { return this; } }
			public mshtml.IHTMLWindow2 parentWindow { get { return this; } }
			public int scrollTop {
				get { return -_browser.AutoScrollPosition.Y; }
				set { _browser.AutoScrollPosition = new Point(0, Math.Max(0, value)); }
			}
			public void focus() { _browser.Focus(); }
			public object execScript(string code, string language) { return null; }
		}

		/// <summary>Holds the one event sink that the form registers.</summary>
		private class ConnectionPoint : UCOMIConnectionPointContainer, UCOMIConnectionPoint {
			public SHDocVw.DWebBrowserEvents Sink;

			public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP) { ppCP = this; }
			public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { ppEnum = null; }
			public void Advise(object pUnkSink, out int pdwCookie) {
				Sink = (SHDocVw.DWebBrowserEvents)pUnkSink;
				pdwCookie = 1;
			}
			public void Unadvise(int dwCookie) { Sink = null; }
			public void GetConnectionInterface(out Guid pIID) { pIID = typeof(SHDocVw.DWebBrowserEvents).GUID; }
			public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) { ppCPC = this; }
			public void EnumConnections(out UCOMIEnumConnections ppEnum) { ppEnum = null; }
		}
	}
}
