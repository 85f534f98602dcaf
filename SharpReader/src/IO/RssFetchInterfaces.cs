using System;

namespace SharpReader.IO {
	/// <summary>
	/// Callback for authentication
	/// </summary>
	public delegate void AuthenticationRequiredCallback(string url, out string userName, out string password);

	/// <summary>
	/// Called on almost every exception
	/// </summary>
	public delegate void ExceptionCallback(Exception e);

	/// <summary>
	/// Callback for when a request completes.
	/// </summary>
	public delegate void RequestCompleteCallback(byte[] dataBuffer, int dataLength, string lastModified, string ETag, string newUrl);

	/// <summary>
	/// Callback for when download starts.
	/// </summary>
	public delegate void StartDownloadCallback();
}
