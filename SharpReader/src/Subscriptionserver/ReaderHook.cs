using System;
using System.Web;
using System.Windows.Forms;

namespace SharpReader.Subscriptionserver {
	/// <summary>
	/// Returns the HTML of the page shown at this moment.
	/// </summary>
	public delegate string GetCurrentPageDelegate();

	/// <summary>
	/// Delegate definition for Subscribing to the new feed event.
	/// </summary>
	public delegate void NewSubscriptionDelegate(string url);
}
