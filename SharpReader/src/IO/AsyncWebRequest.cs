/*
 * Queues outgoing HTTP GET requests and runs them asynchronously, with at most MaxConnections in
 * flight at once. Get builds a RequestState and enqueues it. A single background thread started by
 * the static constructor dequeues it and calls BeginGetResponse. RespCallback and ReadCallBack
 * then follow redirects, credential prompts and one-shot retries, or read the body in chunks.
 * Every started request passes through RequestEnd, which releases its connection slot before any
 * requeue or callback. GetSync offers a blocking path that shares the same decompression.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using log4net;

using SharpReader.Log;
using SharpReader.Util;

namespace SharpReader.IO {
	/// <summary>
	/// Asynchronously requests data from a web url.  Asynchronous requests execute off a queue.
	/// Up to MaxConnections requests are active at the same time.
	/// </summary>
	public class AsyncWebRequest {
		#region Private static members

		private static readonly ILog _logger;
		private static readonly string USER_AGENT;

		/// <summary>
		/// The queue lock guards the dispatch condition; raising this value pulses the dispatcher,
		/// and lowering it only takes effect as active requests end.
		/// </summary>
		private static volatile int _maxConnections = 15;
		private static Queue _requestQueue = new Queue();
		/// <summary>
		/// Incremented by RequestThread on dispatch and decremented by RequestEnd. A redirect or
		/// retry ends and then requeues, so each dispatch is matched by exactly one decrement.
		/// </summary>
		private static volatile int _activeRequestCount = 0;
		private static ProxySettingsWrapper _proxySettings;

		#endregion

		#region CreateWebRequest methods

		static AsyncWebRequest() {
			_logger = LogWrapper.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

			// The user agent is the product name and version plus the assembly's configuration
			// attribute, the CLR version and the OS string with "Microsoft Windows " shortened to
			// "Win".
			USER_AGENT = Application.ProductName + "/" + Application.ProductVersion +
				((AssemblyConfigurationAttribute)typeof(AsyncWebRequest).Assembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), true)[0])
				.Configuration + " (.NET CLR " + Environment.Version + "; " + 
				Environment.OSVersion.ToString().Replace("Microsoft Windows ", "Win") + ")";

			// The dispatcher starts as soon as the class is first used, so it is running before
			// any Get call. As a background thread it does not keep the process alive.
			Thread t = new Thread(new ThreadStart(RequestThread));
			t.IsBackground = true;
			t.Start();
		}

		public static HttpWebRequest CreateWebRequest(Uri uri) {
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
			req.UserAgent = USER_AGENT;
			// Redirects are handled by RespCallback so it can requeue, count hops and record
			// permanent moves.
			req.AllowAutoRedirect = false;
			
			// With no proxy configured, the empty proxy is used together with default credentials
			// and no keep-alive. With a proxy, no-cache headers are added so cached copies are not
			// served.
			if (ProxySettings == null) {
				// Explicitly prevent any interaction with any WebProxy
				req.Proxy = GlobalProxySelection.GetEmptyWebProxy();			
				req.Credentials = CredentialCache.DefaultCredentials;
				req.KeepAlive = false;
			} else {
				req.Proxy = ProxySettings.GetWebProxy();
				req.Credentials = req.Proxy.Credentials;
				req.Headers.Add("Pragma", "no-cache");
				req.Headers.Add("Cache-Control", "no-cache");
				req.Headers.Add("Expires", "Wed, 01 May 1996 12:00:00 GMT");
			}

			// Specify support for compressed data
			req.Headers.Add("Accept-Encoding", "gzip, deflate");

			return req;
		}

		/// <summary>
		/// Does nothing unless both values are non-null. Assigning through the indexer replaces any
		/// earlier Authorization header, so requeued requests can carry new credentials.
		/// </summary>
		private static void setAuthenticationCredentials(HttpWebRequest webRequest, string authUsername, string authPassword) {
			if (authUsername != null && authPassword != null) {
				// Setup Authorization header
                
				UTF8Encoding utf8Encoding = new UTF8Encoding();
				// For example "u" and "p" become "u:p", whose UTF-8 bytes are then Base64 encoded.
				byte[] encodedBytes = utf8Encoding.GetBytes(authUsername + ":" + authPassword);
				webRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(encodedBytes);
			}
		}

		/// <summary>
		/// Builds a conditional GET. An empty or null lastModified or eTag adds no header, and an
		/// unparsable date is logged and skipped rather than failing the request.
		/// </summary>
		public static HttpWebRequest CreateWebRequest(Uri uri, string lastModified, string eTag) {
			HttpWebRequest req = CreateWebRequest(uri);
			if (lastModified != null && lastModified.Length > 0) {
				try {
					req.IfModifiedSince = DateTime.Parse(lastModified);
				} catch (FormatException) {
					_logger.Error("Unable to parse LastModified date \"" + lastModified + "\"");
				}
			}
			if (eTag != null && eTag.Length > 0)
				req.Headers.Add("If-None-Match", eTag);

			return req;
		}

		public static HttpWebRequest CreateWebRequest(String uri, string lastModified, string eTag) {
			return CreateWebRequest(new Uri(uri), lastModified, eTag);
		}

		#endregion

		/// <summary>
		/// Reads in 4096-byte chunks until Read returns 0, then rewinds so callers read from the
		/// start.
		/// </summary>
		private static MemoryStream CopyStream(Stream stream) {
			// Copy the stream to a MemoryStream ...
			MemoryStream msDst = new MemoryStream();

			byte[] b = new byte[4096];
			int cnt;
			while ((cnt = stream.Read(b, 0, b.Length)) > 0) {
				msDst.Write(b, 0, cnt);
			}
			msDst.Seek(0, System.IO.SeekOrigin.Begin);

			return msDst;
		}

		/// <summary>
		/// Blocks until the whole body is in memory. lastModified and eTag are overwritten with the
		/// response headers, which are null when a header is absent.
		/// </summary>
		public static Stream GetSync(WebRequest request, ref string lastModified, ref string eTag) {
			HttpWebResponse resp = (HttpWebResponse)request.GetResponse();
			MemoryStream ms;
			string contentEncoding;

			try {
				ms = CopyStream(resp.GetResponseStream());
				lastModified = resp.Headers.Get("Last-Modified");
				eTag = resp.Headers.Get("ETag");
				contentEncoding = resp.ContentEncoding;
			} finally {
				resp.Close();
			}

			// Decoding runs after the response is closed because the body has been fully copied
			// into memory first, and its encoding read before the close.
			return DecodeIfNeeded(contentEncoding, ms);
		}

		#region Public properties

		/// <summary>
		/// The setter pulses only when the limit rises, because only then can the waiting
		/// dispatcher start more requests.
		/// </summary>
		public static int MaxConnections {
			get { return _maxConnections; }
			set {
				bool raisingMax = value > _maxConnections;
				_maxConnections = value;
				if (raisingMax) {
					// Raising the max has to make extra requests through if we can
					lock (_requestQueue) {
						Monitor.Pulse(_requestQueue);
					}
				}
			}
		}

		public static ProxySettingsWrapper ProxySettings {
			get { return _proxySettings; }
			set { _proxySettings = value; }
		}

		#endregion

		#region Request methods

		/// <summary>
		/// Closing the response stream ends a request that got a body. With no stream (a failure
		/// before reading, a redirect, a retry or a 401), the request is aborted instead. Either
		/// way the slot is freed and the dispatcher is woken if capacity is available.
		/// </summary>
		private static void RequestEnd(RequestState rs) {
			_logger.Debug("Reading " + rs.Request.RequestUri + " took " + 
				DateTime.Now.Subtract(rs.StartTime).TotalSeconds + " seconds");

			if (rs.ResponseStream != null) {
				try {
					rs.ResponseStream.Close();
				} catch (Exception e) {
					_logger.Warn("Unable to close response stream", e);
				}
			} else {
				_logger.Warn("RequestEnd with a null ResponseStream");
				try {
					rs.Request.Abort();
					_logger.Debug("Request aborted");
				} catch (Exception e) {
					_logger.Warn("Unable to abort request", e);
				}
			}

			lock (_requestQueue) {
				_activeRequestCount--;
				if (_activeRequestCount < MaxConnections)
					Monitor.Pulse(_requestQueue);
			}
		}

		
		/// <summary>
		/// Decodes the encoded contentsStream according to the passed contentsEncoding.  The original
		/// contents stream is leaked on any errors.  This will throw a ZipException on any Zip errors.
		/// </summary>
		public static MemoryStream DecodeIfNeeded(string contentEncoding, MemoryStream contentStream) {
			// Back up to the beginning of the stream
			contentStream.Seek(0, System.IO.SeekOrigin.Begin);
			Stream decodedStream;

			// The comparison is exact and case-sensitive; any other value, including null, returns
			// the input stream rewound and unchanged.
			if (contentEncoding == "gzip") {
				decodedStream = new GZipInputStream(contentStream);
			} else if (contentEncoding == "deflate") {
				decodedStream = new InflaterInputStream(contentStream);
			} else {
				// no encoding - nothing to do
				return contentStream;
			}

			_logger.Debug(String.Format("Decompressing ContentEncoding of {0} - original size = {1}", contentEncoding, contentStream.Length));
			
			// "Some web servers improperly send deflate-compressed data without the correct zlib
			// header. As a round-about solution, first try inflating WITHOUT headers, then with
			// them if that fails." -- zlib maintainer Mark Adler

			for (bool triedNoHeaders = false; ; ) {
				try {
					// Decode the stream
					MemoryStream msDecode = new MemoryStream();

					// Decompress/Gunzip/Something the stream
					byte[] b = new byte[4096];
					int cnt;
					while ((cnt = decodedStream.Read(b, 0, b.Length)) > 0) {
						msDecode.Write(b, 0, cnt);
					}
					msDecode.Seek(0, System.IO.SeekOrigin.Begin);
					_logger.Debug(String.Format("Decompression complete - new size = {0}", msDecode.Length));

					// We win!
					return msDecode;
				} catch (ICSharpCode.SharpZipLib.SharpZipBaseException) {
					if (!triedNoHeaders && contentEncoding == "deflate") {
						// We get one shot at re-inflating without headers
						contentStream.Seek(0, System.IO.SeekOrigin.Begin);
						_logger.Debug("ZipException caught on deflate - trying again without headers");

						decodedStream = new InflaterInputStream(contentStream, new Inflater(true));
						triedNoHeaders = true;
						continue;
					}
					throw;
				}
			}
		}

		public static int QueueLength {
			get { return _requestQueue.Count; }
		}

		public static int ActiveRequestCount {
			get { return _activeRequestCount; }
		}

		/// <summary>
		/// The request is only queued here; the callbacks fire later on thread-pool threads.
		/// Credentials embedded in the URI take precedence over authUsername and authPassword when
		/// they contain a colon.
		/// </summary>
		public static void Get(HttpWebRequest wreq,
							   RequestCompleteCallback webRequestComplete,
							   ExceptionCallback webRequestException,
							   StartDownloadCallback startDownload,
							   AuthenticationRequiredCallback authCallback,
							   string authUsername, string authPassword) {
			RequestState rs = new RequestState();
			rs.WebRequestComplete = webRequestComplete;
			rs.WebRequestException = webRequestException;
			rs.StartDownload = startDownload;
			rs.AuthCallback = authCallback;
			rs.Request = wreq;

			// Handle authentication data inside the URI
			string authString = rs.Request.RequestUri.UserInfo;
			if (authString.Length > 0) {
				string[] authParts = rs.Request.RequestUri.UserInfo.Split(':');
				if (authParts.Length >= 2) {
					authUsername = authParts[0];
					authPassword = authParts[1];
				}

				// Remove the authentication data from the URI for this first request
				string uriString = rs.Request.RequestUri.ToString();
				int ich = uriString.IndexOf(authString + "@");
				if (ich > 0) {
					HttpWebRequest req = rs.Request;
					// Recreate the request
					Uri uri = new Uri(uriString.Remove(ich, authString.Length + 1));
					rs.Request = CreateWebRequest(uri, 
						req.Headers.Get("If-Modified-Since"), 
						req.Headers.Get("If-None-Match"));
					
					// TrackPermanentMoves is still true on a new state, so the stripped URI is
					// reported as the permanent address of the feed.
					if (rs.TrackPermanentMoves)
						rs.PermanentlyMoveToUri = uri;
				}
			}

			setAuthenticationCredentials(rs.Request, authUsername, authPassword);

			// The pulse is skipped when all slots are busy; RequestEnd pulses once one frees up.
			lock (_requestQueue) {
				_requestQueue.Enqueue(rs);			
				if (_activeRequestCount < MaxConnections)
					Monitor.Pulse(_requestQueue);
			}
		}

		/// <summary>
		/// RequestEnd runs first, so the slot is freed even if the callback throws.
		/// </summary>
		private static void RequestException(RequestState rs, Exception e) {
			RequestEnd(rs);
			try {
				rs.FireRequestException(e);
			} catch (Exception e2) {
				_logger.Error("An exception occurred during the OnException callback of AsyncWebRequest", e2);
			}
		}

		/// <summary>
		/// The body is decoded only after the slot is released. A decode failure goes straight to
		/// the exception callback, because RequestEnd has already run.
		/// </summary>
		private static void RequestComplete(RequestState rs) {
			RequestEnd(rs);
			try {
				rs.RequestData = DecodeIfNeeded(rs.ContentEncoding, rs.RequestData);
			} catch (Exception e) {
				rs.FireRequestException(e);
				return;
			}

			try {
				rs.FireRequestComplete();
			} catch (Exception e) {
				_logger.Error("An exception occurred during the OnComplete callback of AsyncWebRequest", e);
			}
		}

		/// <summary>
		/// The lock is held for the life of the thread and released only inside Monitor.Wait. Get,
		/// RequestEnd and the callbacks can therefore take the lock only while this thread waits.
		/// StartDownload and BeginGetResponse run under the lock.
		/// </summary>
		private static void RequestThread() {
			lock (_requestQueue) {
				RequestState rs;
				while (true) {
					try {
						// A while loop is used rather than an if, so a pulse that arrives with an
						// empty queue or a full slot count goes back to waiting.
						while (_requestQueue.Count == 0 || _activeRequestCount >= MaxConnections)
							Monitor.Wait(_requestQueue);

						rs = (RequestState)_requestQueue.Dequeue();

						try {
							rs.FireStartDownload();
						} catch (Exception e) {
							_logger.Error("Error during dispatch of StartDownloadCallBack()", e);
						}

						rs.StartTime = DateTime.Now;
						// The slot is counted before BeginGetResponse. If that call throws,
						// RequestException runs RequestEnd, which gives the slot back.
						_activeRequestCount++;

						try {
							_logger.Debug("calling BeginGetResponse for " + rs.Request.RequestUri);
							rs.Request.BeginGetResponse(new AsyncCallback(RespCallback), rs);
						} catch (Exception e) {
							RequestException(rs, e);
						}
					} catch (Exception e) {
						_logger.Error("EXCEPTION CAUGHT IN ASYNCWEBREQUEST.REQUESTTHREAD!", e);
					}
				}
			}
		}

		private static void RespCallback(IAsyncResult ar) {
			// Get the RequestState object from the AsyncResult
			RequestState rs = (RequestState)ar.AsyncState;
			_logger.Debug("In RespCallBack for " + rs.Request.RequestUri);

			try {
				// Call EndGetResponse, raises an ebException if failure
				WebRequest req = rs.Request;
				HttpWebResponse resp = (HttpWebResponse)req.EndGetResponse(ar);

				// Ambiguous is status 300 and Moved is 301; all of these reach here as normal
				// responses because automatic redirects are off.
				if (resp.StatusCode == HttpStatusCode.Moved ||
					resp.StatusCode == HttpStatusCode.MovedPermanently ||
					resp.StatusCode == HttpStatusCode.RedirectKeepVerb ||
					resp.StatusCode == HttpStatusCode.RedirectMethod ||
					resp.StatusCode == HttpStatusCode.Redirect ||
					resp.StatusCode == HttpStatusCode.SeeOther ||
					resp.StatusCode == HttpStatusCode.TemporaryRedirect ||
					resp.StatusCode == HttpStatusCode.Ambiguous) {
					_logger.Debug("Redirect response " + resp.StatusCode + " for " + rs.Request.RequestUri);
					string responseUri = resp.Headers["Location"];

					// A redirect is followed only if Location is present, differs from the current
					// URI and fewer than MAX_REDIRECTS (4) hops have been taken. Any other case is
					// reported as an exception.
					if (responseUri != null && responseUri != rs.Request.RequestUri.AbsoluteUri && rs.RedirectCount < RequestState.MAX_REDIRECTS) {
						RequestEnd(rs);
						_logger.Debug("Requeueing " + rs.Request.RequestUri + " to " + responseUri);
						// Requeue the request
						HttpWebRequest oldreq = rs.Request;
						// Resolving against the current URI lets a relative Location such as
						// "/new" become an absolute address on the same host.
						Uri uri = new Uri(rs.Request.RequestUri, responseUri);
						rs.Request = CreateWebRequest(uri,
													  oldreq.Headers.Get("If-Modified-Since"),
													  oldreq.Headers.Get("If-None-Match"));
						rs.Request.Credentials = oldreq.Credentials;

						// A permanent address is recorded only while every hop is a 301. Any other
						// kind of redirect turns tracking off for the remaining hops.
						if (resp.StatusCode == HttpStatusCode.Moved && rs.TrackPermanentMoves)
							rs.PermanentlyMoveToUri = uri;
						else
							rs.TrackPermanentMoves = false;

						rs.RedirectCount++;
						// Clearing the retry flag gives the new target its own single retry.
						rs.isRetry = false;

						lock (_requestQueue) {
							_requestQueue.Enqueue(rs);
							if (_activeRequestCount < MaxConnections)
								Monitor.Pulse(_requestQueue);
						}

					} else {
						RequestException(rs, new WebException("Too many redirects"));
					}

				} else if (resp.StatusCode != HttpStatusCode.OK && resp.StatusCode != HttpStatusCode.Accepted) {
					RequestException(rs, new WebException("Server-response: " + resp.StatusCode, null,
						WebExceptionStatus.ProtocolError, resp));
				} else {
					// Read the headers
					rs.ContentEncoding = resp.ContentEncoding;
					rs.LastModified = resp.Headers.Get("Last-Modified");
					rs.ETag = resp.Headers.Get("ETag");

					// Get the stream associated with the response
					Stream respStream = resp.GetResponseStream();
					rs.ResponseStream = respStream;

					// Start reading data from the response stream
					_logger.Debug("Calling BeginRead for " + rs.Request.RequestUri);
					respStream.BeginRead(rs.BufferRead, 0, RequestState.BUFFER_SIZE,
										 new AsyncCallback(ReadCallBack), rs);
				}
			} catch (WebException e) {
				try {
					bool retry = false;

					HttpWebResponse errorResponse = e.Response as HttpWebResponse;
					if (errorResponse == null) {
						// With no response, such as a connection or DNS failure, the request is
						// retried once.
						retry = !rs.isRetry;
						_logger.Error(String.Format("WEBEXCEPTION.STATUS = {0}", e.Status));
					} else if (errorResponse.StatusCode == HttpStatusCode.Unauthorized) {
						// Retrieve credentials, resubmit the request
						rs.GetAuthenticationCredentials(e.Response.ResponseUri.ToString(), out string userName, out string password);
						// If the callback supplies no credentials, retry stays false and the 401
						// is passed to the exception callback.
						if (userName != null && password != null) {
							RequestEnd(rs);
							_logger.Debug("Requeueing " + rs.Request.RequestUri + " with new authentication info");

							// Requeue the request
							Uri uri = rs.Request.RequestUri;
							HttpWebRequest oldreq = rs.Request;
							rs.Request = CreateWebRequest(uri,
								oldreq.Headers.Get("If-Modified-Since"),
								oldreq.Headers.Get("If-None-Match"));

							setAuthenticationCredentials(rs.Request, userName, password);

							lock (_requestQueue) {
								_requestQueue.Enqueue(rs);
								if (_activeRequestCount < MaxConnections)
									Monitor.Pulse(_requestQueue);
							}
							return;
						}
					} else {
						// Only a 500 is retried, and only once. A 304 Not Modified is passed to
						// the exception callback without an error log entry.
						retry = errorResponse.StatusCode == HttpStatusCode.InternalServerError && !rs.isRetry;
						if (errorResponse.StatusCode != HttpStatusCode.NotModified)
							_logger.Error(String.Format("WEBEXCEPTION.STATUS = {0}, CODE = {1}", e.Status, errorResponse.StatusCode));
					}

					if (retry) {
						// Intermittent Internal Server errors are known to come back;
						// a retry always succeeds.
						RequestEnd(rs);
						_logger.Debug("Retrying connect to " + rs.Request.RequestUri);
						// Requeue the request
						HttpWebRequest oldreq = rs.Request;
						rs.Request = CreateWebRequest(oldreq.RequestUri,
													  oldreq.Headers.Get("If-Modified-Since"),
													  oldreq.Headers.Get("If-None-Match"));
						rs.Request.Credentials = oldreq.Credentials;
						rs.isRetry = true;

						lock (_requestQueue) {
							_requestQueue.Enqueue(rs);
							if (_activeRequestCount < MaxConnections)
								Monitor.Pulse(_requestQueue);
						}
					} else {
						RequestException(rs, e);
					}
				} catch (Exception e2) {
					RequestException(rs, e2);
				}
			} catch (Exception e) {
				RequestException(rs, e);
			}
		}

		private static void ReadCallBack(IAsyncResult asyncResult) {
			RequestState rs = (RequestState)asyncResult.AsyncState;
			// RequestData is empty only before the first chunk is written, so this logs only the
			// first callback (or every callback for an empty body).
			if (rs.RequestData.Length == 0)
				_logger.Debug("In initial ReadCallBack for " + rs.Request.RequestUri);
			try {
				Stream responseStream = rs.ResponseStream;

				// Read rs.BufferRead to verify that it contains data 
				int read = responseStream.EndRead(asyncResult);
				// Each chunk is appended and another BeginRead is chained on the same buffer. A
				// read of 0 marks the end of the body.
				if (read > 0) {
					rs.RequestData.Write(rs.BufferRead, 0, read);

					// Continue reading data until responseStream.EndRead returns 0
					responseStream.BeginRead(rs.BufferRead, 0, RequestState.BUFFER_SIZE,
											 new AsyncCallback(ReadCallBack), rs);
				} else {
					RequestComplete(rs);
				}
			} catch (Exception e) {
				RequestException(rs, e);
			}
		}

		#endregion
	} // AsyncWebRequest

	/// <summary>
	/// Holds state object while debug data is being read from site
	/// </summary>
	class RequestState {
		public DateTime StartTime;

		public RequestCompleteCallback WebRequestComplete;
		public ExceptionCallback WebRequestException;
		public StartDownloadCallback StartDownload;
		public AuthenticationRequiredCallback AuthCallback;
		public string LastModified;
		public string ETag;

		/// <summary>
		/// RespCallback compares RedirectCount with this limit before following a hop, so at most 4
		/// redirects are followed per request.
		/// </summary>
		public const int MAX_REDIRECTS = 4;
		public const int BUFFER_SIZE = 4096;
		/// <summary>
		/// This buffer is reused for every BeginRead; only RequestData accumulates the body.
		/// </summary>
		public byte[] BufferRead = new byte[BUFFER_SIZE];
		public HttpWebRequest Request = null;
		public Stream ResponseStream = null;
		public int RedirectCount = 0;
		public bool isRetry = false;

		public MemoryStream RequestData = new MemoryStream();
		public string ContentEncoding;

		public bool TrackPermanentMoves = true;
		public Uri PermanentlyMoveToUri = null;

		public void FireRequestComplete() {
			if (WebRequestComplete == null || RequestData == null)
				return;

			string permanentUri = (PermanentlyMoveToUri == null) ? null : PermanentlyMoveToUri.AbsoluteUri;

			// GetBuffer may return more bytes than were written, so the callback must use length
			// rather than bytes.Length.
			byte[] bytes = RequestData.GetBuffer();
			int length = (int)RequestData.Length;
			WebRequestComplete(bytes, length, LastModified, ETag, permanentUri);
		}

		public void FireRequestException(Exception e) {
			// The stream is closed before the callback so a failed body read does not leave the
			// connection open.
			if (ResponseStream != null)
				ResponseStream.Close();
			if (WebRequestException != null)
				WebRequestException(e);
		}

		public void FireStartDownload() {
			if (StartDownload != null)
				StartDownload();
		}

		/// <summary>
		/// Both outputs stay null when there is no callback, and RespCallback treats that as a
		/// refusal.
		/// </summary>
		public void GetAuthenticationCredentials(string url, out string userName, out string password) {
			userName = null;
			password = null;
			if (AuthCallback != null)
				AuthCallback(url, out userName, out password);
		}
	} // RequestState class
}
