using System;
using System.Collections;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Presents an <see cref="IStringSource"/> as the string list of an
	/// <see cref="Interop.AutoCompleteClass"/> object. The strings are read
	/// at each enumeration, so strings added later are offered too.
	/// </summary>
	internal sealed class StringSourceACListAdapter : IEnumerable
	{
		private IStringSource _Source;

		public StringSourceACListAdapter(IStringSource source)
		{
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			_Source = source;
		}

		/// <summary>
		/// Replaces the string source.
		/// </summary>
		public void Reset(IStringSource source)
		{
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			_Source = source;
		}

		public IEnumerator GetEnumerator()
		{
			IStringSource source = _Source;
			for (int i = 0; i < source.Count; i++) {
				yield return source[i];
			}
		}
	}
}
