/*
 * Runs a throwaway HTTP server for the tests. The constructor picks a free loopback port and
 * starts an HttpListener on it. A background thread then serves requests one at a time, passing
 * each to the handler and closing the response afterwards. Send writes a UTF-8 XML body,
 * optionally gzip-compressed, and Get is a proxy-less client for the program's own servers.
 * Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SharpReader.Tests {
	/// <summary>
	/// An HTTP server on a free loopback port; each request is answered by the handler.
	/// </summary>
	public class CoreTestServer : IDisposable {
		private readonly HttpListener _listener = new HttpListener();
		public readonly string BaseUrl;

		public CoreTestServer(Action<HttpListenerContext> handler) {
			// Port 0 lets the operating system pick a free port; the probe is stopped so the
			// HttpListener can bind that same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			Thread thread = new Thread(() => {
				try {
					// Runs until Close makes GetContext throw; that exception is swallowed below,
					// ending the thread quietly.
					while (true) {
						HttpListenerContext context = _listener.GetContext();
						// A handler exception is printed and the loop goes on; the response is
						// closed either way, with whatever status the handler set, e.g. a bodiless
						// 304.
						try { handler(context); } catch (Exception e) { Console.WriteLine(e); }
						context.Response.Close();
					}
				} catch (Exception) {}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public static void Send(HttpListenerContext context, string body, bool gzip = false) {
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			if (gzip) {
				MemoryStream ms = new MemoryStream();
				// The GZipStream must be disposed before ToArray so the compressed tail is flushed
				// into the MemoryStream.
				using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
					gz.Write(bytes, 0, bytes.Length);
				bytes = ms.ToArray();
				context.Response.AddHeader("Content-Encoding", "gzip");
			}
			context.Response.ContentType = "text/xml";
			// The length is the sent length, i.e. the compressed one when gzip is on.
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// A plain GET of a loopback address, for the program's own servers.
		/// </summary>
		public static string Get(string url) {
			using (WebClient client = new WebClient()) {
				// Without a proxy, loopback requests go straight to the local server.
				client.Proxy = null;
				return client.DownloadString(url);
			}
		}

		public void Dispose() {
			_listener.Close();
		}
	}
}
