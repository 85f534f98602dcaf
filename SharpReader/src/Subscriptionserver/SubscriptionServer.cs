/*
 * Answers local requests on port 5335 that carry a url query parameter. It extracts and
 * URL-decodes the address, passes it to the subscription delegate, and always replies with a page
 * that sends the browser back one step in its history.
 */
using System;
using System.Net.Sockets;
using System.Web;

namespace SharpReader.Subscriptionserver {
	public class SubscriptionServer : AbstractServer {
		private const int PORT = 5335;
		private const string REQUEST_PREFIX = "GET /system/pages/subscriptions?url=";
		private NewSubscriptionDelegate _newSubscriptionDelegate;

		public SubscriptionServer(NewSubscriptionDelegate newSubscriptionDelegate) : base(PORT) {
			_newSubscriptionDelegate = newSubscriptionDelegate;
		}

		protected override void handleIncomingRequest(string requestStr, Socket socket) {
			if (requestStr.StartsWith(REQUEST_PREFIX)) {
				// The first space after the prefix ends the request target in the request line.
				int endPos = requestStr.IndexOf(" ", REQUEST_PREFIX.Length);
				// A long address comes in more than one chunk: read on to the space that ends it.
				byte[] more = new byte[1024];
				int count;
				while (endPos == -1 && (count = socket.Receive(more)) > 0) {
					requestStr += System.Text.Encoding.ASCII.GetString(more, 0, count);
					endPos = requestStr.IndexOf(" ", REQUEST_PREFIX.Length);
				}
				int andPos = requestStr.IndexOf("&", REQUEST_PREFIX.Length);
				if (andPos != -1 && andPos < endPos) endPos = andPos;
				string url = requestStr.Substring(REQUEST_PREFIX.Length,
					endPos - REQUEST_PREFIX.Length);
				url = HttpUtility.UrlDecode(url);
				_logger.Debug("Subscribing to url \"" + url + "\"");
				// The delegate is optional; without one, the address is only logged.
				if (_newSubscriptionDelegate != null) 
					_newSubscriptionDelegate(url);
			}
			// Sent for every request, matching or not.
			SendHistoryBack(socket);
		}

		/// <summary>
		/// Sends a 200 response whose page sends the browser back to the origin page.
		/// </summary>
		private void SendHistoryBack(Socket socket) {
			string response = "HTTP/1.0 200 OK\r\n" +
				"Content-Type: text/html\r\n" +
				"\r\n" +
				"<html><body onload=\"javascript:history.go(-1)\"></body></html>";
			SendResponse(response, socket);
		}
	}
}
