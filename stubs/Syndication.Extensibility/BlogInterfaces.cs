// Stand-in for the Syndication.Extensibility assembly: the blog plug-in interfaces that
// SharpReader's PluginManager looks for in the plugins folder. That assembly is not served by any
// registry; this declares only the members SharpReader calls, under the same assembly and namespace
// name, so plug-ins built against it bind.
using System.Windows.Forms;
using System.Xml;

namespace Syndication.Extensibility
{
	/// <summary>
	/// A plug-in that posts an item (handed in as a one-item RSS 2.0 document) and may be configured.
	/// </summary>
	public interface IBlogExtension
	{
		string DisplayName { get; }
		bool HasConfiguration { get; }
		void Configure(IWin32Window parent);
		void BlogItem(XmlDocument rssFragment, bool edited);
	}

	/// <summary>
	/// The simpler plug-in: only posts an item.
	/// </summary>
	public interface IBlogThis
	{
		void BlogItem(XmlDocument rssFragment);
	}
}
