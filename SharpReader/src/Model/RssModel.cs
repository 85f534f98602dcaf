/*
 * Declares the delegate signatures the feed model uses to receive fetched data and report refresh
 * results, plus two three-way option enums.
 */
using System;
using Microsoft.Win32;

namespace SharpReader.Model {
	public delegate void LoadFeedDataDelegate(byte[] dataBuffer, int dataLength, string lastModified, string eTag, string newUrl);
	public delegate void NodeRefreshCompleteDelegate(RssFeed feedNode, bool changed);
	public delegate void NodeRefreshExceptionDelegate(RssFeed feedNode, Exception e);
	public delegate void NodeActionDelegate(RssFeed feedNode);
	public enum AutoOpenLinkEnum {
		Default = 0,
		Always = 1,
		Never = 2,
		IfNoDescriptionPresent = 3
	}

	/// <summary>
	/// Default is 0, so a field of this type that is never assigned reads as Default.
	/// </summary>
	public enum DefaultableBoolean {
		Default = 0,
		Yes = 1,
		No = 2
	}
}
