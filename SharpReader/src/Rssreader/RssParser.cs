/*
 * Declares the subset of XmlReader members the parser reads through, and the three feed formats it
 * tells apart: RSS and two ATOM kinds.
 */
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;

namespace SharpReader.Rssreader {
	public interface IXmlReader {
		XmlNameTable NameTable { get; }
		void MoveToContent();
		string LocalName { get; }
		void Read();
		XmlNodeType NodeType { get; }
		int LineNumber { get; }
		int LinePosition { get; }
		string NamespaceURI { get; }
		void Skip();
		bool IsEmptyElement { get; }
	}

	public enum FeedType {
		RSS = 0,
		ATOM03 = 1,
		ATOM1 = 2,
	}
}
