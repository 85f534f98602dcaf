using System.Windows.Forms;

namespace SharpReader.Plugin
{
	using Model;
	
	/// <summary>
	/// Plugin to SharpReader. Each plugin can provide zero or more menu entries
	/// in the list view context menu's "Plugins" menu. Plugins can be configured.
	/// </summary>
	public interface SharpReaderPlugin
	{
		/// <summary>
		/// The name to be displayed for this menu entry
		/// </summary>
		string DisplayName {get;}
		
		/// <summary>
		/// When false, Configure is never called.
		/// </summary>
		bool HasConfiguration {get;}
		
		/// <summary>
		/// Show configuration dialog. This is only called when HasConfiguration
		/// returns true;
		/// </summary>
		/// <param name="parent"> Pass this to ShowDialog() to make the dialog modal.</param>
		void Configure(IWin32Window parent);
		
		/// <summary>
		/// Runs for the item picked in the list view's context menu.
		/// </summary>
		void ExecutePlugin(RssItem item);
		
	} // interface
}
