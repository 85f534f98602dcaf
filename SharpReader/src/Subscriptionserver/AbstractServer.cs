/*
 * Runs a tiny HTTP listener on the loopback address. Start opens the TcpListener and starts a
 * background thread running HandleRequests. That thread accepts one connection at a time and reads
 * a single receive of up to 1024 bytes as ASCII. It passes the text and socket to the subclass's
 * handleIncomingRequest, then closes the socket. Subclasses therefore reply through SendResponse
 * before returning. Stop sets _isStopped before aborting the thread, so the exception that ends
 * the accept loop makes it exit quietly instead of logging.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using log4net;
using SharpReader.Log;

namespace SharpReader.Subscriptionserver
{
	/// <summary>
	/// Base class for a small http server listening on localhost at a given port.
	/// Each request received is passed on to handleIncomingRequest.
	/// 
	/// it is of course assumed that the browser does not block local network connections.
	/// </summary>
	public abstract class AbstractServer {
		protected static readonly ILog _logger =
			LogWrapper.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		protected TcpListener _listener;
		protected Thread _listenerThread;
		protected int _port;
		protected bool _isStopped = true;

		protected AbstractServer(int port) {
			_port = port;
		}

		public void Start() {
			try {
				_isStopped = false;
				// Bound to the loopback address only, so other hosts cannot reach the port.
				_listener = new TcpListener(IPAddress.Loopback, _port);
				_listener.Start();
				Thread t = new Thread(new ThreadStart(HandleRequests));
				t.IsBackground = true;
				_listenerThread = t;
				t.Start();
			} catch (Exception e) {
				// A failure here, for example the port already being in use, is only logged. No
				// listener thread is started.
				_logger.Error("Error starting Subscription Server ", e);
			}

		}

		public void Stop() {
			try {
				_isStopped = true;
				if (_listenerThread != null) {
					_listenerThread.Abort();
					// Waits at most two seconds for the thread to end, then stops the listener.
					_listenerThread.Join(2000);
					_listenerThread = null;
				}
				if (_listener != null)
					_listener.Stop();
			} catch (Exception e) {
				_logger.Error("Error stopping Subscription Server ", e);
			}
		}

		protected void SendResponse(string str, Socket socket) {
			try {
				if (socket.Connected) {
					// Replies are UTF-8 encoded, while requests are decoded as ASCII.
					Byte[] bSend = Encoding.UTF8.GetBytes(str);
					if (socket.Send(bSend, bSend.Length, 0) == -1) _logger.Error("Socket Error - unable to send data");
				} else _logger.Error("Connection Dropped");
			} catch (Exception e) {
				_logger.Error("An exception was thrown while attempting to send data", e);
			}
		}

		/// <summary>
		/// Handles the requests in a separate thread, waits for new request, processes request,
		/// and close connection.
		/// </summary>
		private void HandleRequests() {			
			// Reused for every connection. A request longer than 1024 bytes arrives truncated, and
			// any rest is left for the subclass to read.
			Byte[] bReceive = new Byte[1024];
			while(true) {
				Socket clientSocket = null;
				try {
					clientSocket = _listener.AcceptSocket();
					if (clientSocket.Connected) {
						if (clientSocket.RemoteEndPoint.ToString().StartsWith("127.0.0.1:")) {
							int bytesReceived = clientSocket.Receive(bReceive,bReceive.Length,0);
							string requestStr = Encoding.ASCII.GetString(bReceive, 0, bytesReceived);
							handleIncomingRequest(requestStr, clientSocket);
						} else _logger.Error("Connection received from another host: " + clientSocket.RemoteEndPoint);
					}
				} catch(Exception e) {
					// The flag separates shutdown from a real error, so one bad connection does
					// not end the loop.
					if (_isStopped) {
						break;
					} else _logger.Error("Error in SubscriptionServer", e);
				} finally {
					// Closed on every path, after the handler has returned.
					if (clientSocket != null) 
						clientSocket.Close();					
				}
			}
		}

		protected abstract void handleIncomingRequest(string requestStr, Socket socket);
	}
}
