/*
 * Declares two callback signatures: one sets a tree node's icon by index, the other receives an
 * item whose link was clicked.
 */
using System.Windows.Forms;
using log4net;
using log4net.Config;
using System.Xml.Serialization;
using SharpReader.Model;
using SharpReader.Util;

namespace SharpReader.UI {
	public delegate void TreeNodeIconUpdateDelegate(TreeNode treeNode, int iconIndex);
	public delegate void ItemLinkClickedDelegate(RssItem item);	

}
