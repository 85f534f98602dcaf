/*
 * Serves a StringCollection as the item source for an auto-complete dropdown. Changes go straight
 * into the collection handed in, so Load and Save have nothing to do.
 */
using System.Collections.Specialized;
using QuabeTro.Windows.Forms.AutoComplete;

namespace SharpReader.Settings {
	public class DropdownStringSource : IStringSource {
		private StringCollection _strings;
		public DropdownStringSource(StringCollection astrings) {
			_strings = astrings;
		}

		/// <summary>
		/// Trims the input, and ignores null, blank and already-present strings.
		/// </summary>
		public void AddString(string s) {
			if (s != null) {
				s = s.Trim();
				if (s.Length > 0 && !_strings.Contains(s)) _strings.Add(s);				
			}			
		}

		#region IStringSource Members

		public int Count {
			get {
				return _strings.Count;
			}
		}

		public string this[int i] {
			get {
				return _strings[i];
			}
		}

		public void RemoveString(string s) {
			_strings.Remove(s);
		}

		public void Load() {
		}

		public void Save() {
		}

		#endregion
	}
}
