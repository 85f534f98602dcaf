/*
 * Wraps an XmlTextReader built over a text reader or a stream and hands each IXmlReader member
 * straight to it, so callers parse feeds through the interface without depending on the concrete
 * reader class.
 */
using System.IO;
using System.Xml;

namespace SharpReader.Rssreader {
		/// <summary>
		/// Reads RSS from a text reader or stream.
		/// </summary>
	public class DefaultXmlReader : IXmlReader {
		#region Class Variables
		private XmlTextReader _xmlReader;
		#endregion
		#region Constructors
		public DefaultXmlReader(TextReader reader) {
			_xmlReader = new XmlTextReader(reader);
			// With no resolver set, the reader does not fetch external resources such as DTDs that
			// a document refers to.
			_xmlReader.XmlResolver = null;
		}
		public DefaultXmlReader(Stream stream) {
			_xmlReader = new XmlTextReader(stream);
			// Set to null for the same reason as in the text-reader constructor.
			_xmlReader.XmlResolver = null;
		}
		#endregion
		#region IXmlReader Members
		public XmlNameTable NameTable {get {return _xmlReader.NameTable;}}
		public void MoveToContent() {_xmlReader.MoveToContent();}
		public string LocalName{get{return _xmlReader.LocalName;}}
		public void Read() {_xmlReader.Read();}
		public XmlNodeType NodeType{get{return _xmlReader.NodeType;}}
		public int LineNumber {get {return _xmlReader.LineNumber;}}
		public int LinePosition {get {return _xmlReader.LinePosition;}}
		public string NamespaceURI{get{return _xmlReader.NamespaceURI;}}
		public void Skip() {_xmlReader.Skip();}
		public bool IsEmptyElement {get {return _xmlReader.IsEmptyElement;}}
		#endregion
	}
}
