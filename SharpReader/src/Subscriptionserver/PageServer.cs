/*
 * Serves the reader's current page to a local browser on loopback port 12108. Each matching
 * request calls the supplied delegate on the listener thread and returns its HTML with headers
 * that turn off caching.
 */
using System;
using System.Net.Sockets;
using log4net;
using SharpReader.Log;

namespace SharpReader.Subscriptionserver
{
	/// <summary>
	/// Code to start a small http server at localhost:12108 to return the current
	/// page contents of sharpreader
	/// it is of course assumed that the browser does not block local network connections.
	/// </summary>
	public class PageServer : AbstractServer {
		private const int PORT = 12108;
		private const string REQUEST_PREFIX = "GET /sharpreader/page.html";
		public const string REQUEST_URL = "http://127.0.0.1:12108/sharpreader/page.html";

		private GetCurrentPageDelegate _getCurrentPageDelegate;

		public PageServer(GetCurrentPageDelegate getCurrentPageDelegate) : base(PORT) {
			_getCurrentPageDelegate = getCurrentPageDelegate;
		}

		protected override void handleIncomingRequest(string requestStr, Socket socket) {
			string response;
			// Prefix match, so a query string after page.html still gets the page. Any other
			// request gets 410 Gone.
			if (requestStr.StartsWith(REQUEST_PREFIX)) {
				string page = _getCurrentPageDelegate();
				// No Content-Length is sent; the body ends when the base class closes the socket.
				response = "HTTP/1.0 200 OK\r\n" +
					"Content-Type: text/html; charset=utf-8\r\n" +
					"Connection: close\r\n" +
					"Expires: Wed, 13 Apr 2005 20:45:40 GMT\r\n" +
					"Cache-Control: no-cache\r\n" +
					"Pragma: no-cache\r\n" +
					"\r\n" + page;
			} else response = "HTTP/1.0 410 Gone\r\nContent-Type: text/html\r\n\r\n" +
					 "<html><body>410: Gone</body></html>";
			SendResponse(response, socket);
		}
	}
}
