/*
 * Keeps a font as serializable name, size and style, and builds Font objects from them lazily.
 * Every setter drops the cached fonts, so the next read rebuilds them from the current values.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Xml.Serialization;

namespace SharpReader.Settings {
	public class FontWrapper {
		private string _name = "Arial";
		private float _size = 8;
		private FontStyle _style = FontStyle.Regular;
		private Font _font = null;
		private Font _boldFont = null;
		private Font _boldItalicFont = null;

		[XmlAttribute("name")]
		public string Name {
			get { return _name; }
			set {
				_name = value;
				_font = null; _boldFont = null; _boldItalicFont = null;
			}
		}
		[XmlAttribute("size")]
		public float Size {
			get { return _size; }
			set { 
				_size = value; 
				_font = null; _boldFont = null; _boldItalicFont = null;}
		}
		[XmlAttribute("style")]
		public FontStyle Style {
			get { return _style; }
			set { 
				_style = value; 
				_font = null; _boldFont = null; _boldItalicFont = null;}
		}
		
		[XmlIgnore]
		public Font Font {
			get { if (_font == null) _font = new Font(_name, _size, _style); return _font; }
			set { _font = value; _boldFont = null; _boldItalicFont = null;
				// Copies the font's values back into the serialized fields, so the next settings
				// save records the new font.
				_name = _font.Name; _size = _font.Size; _style = _font.Style; }
		}
		[XmlIgnore]
		public Font BoldFont {
			get {
				if (_boldFont == null) {
					Font f = Font;
					// If the family has no bold style, the regular font object is reused.
					if (Font.FontFamily.IsStyleAvailable(FontStyle.Bold)) _boldFont = new Font(f, f.Style | FontStyle.Bold);
					else _boldFont = _font;
				}
				return _boldFont;
			}
		}
		[XmlIgnore]
		public Font ItalicFont {
			// Adds italic and bold to the base style wherever the family offers them, so the
			// result is bold italic when both exist.
			get {
				if (_boldItalicFont == null) {
					Font f = Font;
					FontStyle style = f.Style;
					if (Font.FontFamily.IsStyleAvailable(FontStyle.Italic)) style |= FontStyle.Italic;
					if (Font.FontFamily.IsStyleAvailable(FontStyle.Bold)) style |= FontStyle.Bold;
					_boldItalicFont = new Font(f, style);
				}
				return _boldItalicFont;
			}
		}
	}
}
