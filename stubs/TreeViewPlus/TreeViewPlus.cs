// Stand-in for Pritatia.Components.TreeViewPlus, a TreeView extension from a package that is
// not served. Only what the main window uses: a plain TreeView with the GetNodeInfo event,
// which this stand-in never raises (nothing here asks for extra node information).
using System.Windows.Forms;

namespace Pritatia.Components {
	public delegate void GetNodeInfoDelegate(object sender, TreeNode node);

	public class TreeViewPlus : TreeView {
		public event GetNodeInfoDelegate GetNodeInfo;
	}
}
