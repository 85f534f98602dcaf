using System.Collections;

namespace SharpReader.Util {
	/// <summary>
	/// A link found in an &lt;a href&gt; tag: its address and the text between the tags.
	/// </summary>
	public class AHref : ILinkable {
		private string _link;
		private string _text;

		public AHref(string link, string text) {
			_link = link;
			_text = text;
		}

		public string Link {
			get { return _link; }
			set { _link = value; }
		}

		public string Text {
			get { return _text; }
		}

		public override string ToString() {
			return _link;
		}
	}

	/// <summary>
	/// Orders AHrefs by their text.
	/// </summary>
	public class AHrefTextComparer : IComparer {
		public int Compare(object x, object y) {
			return string.Compare(((AHref)x).Text, ((AHref)y).Text, true);
		}
	}
}
