/*
 * Converts between an IStringSource and a single CRLF-separated string. Loading calls Load and
 * then joins the entries; saving empties the source, adds each line and calls Save.
 */
using Microsoft.VisualBasic;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Provides common methods for <see cref="IStringSource"/> implementations.
	/// </summary>
	public sealed class StringSourceHelper
	{
		private StringSourceHelper()
		{}
		
		/// <summary>
		/// Loads a string source.
		/// </summary>
		/// <param name="source">The <see cref="IStringSource"/> to load.</param>
		/// <returns>The strings of the string source, each string
		/// separated by a carriage return and a line feed character; an empty string
		/// if <paramref name="source"/> is a null reference.</returns>
		public static string LoadStrings(IStringSource source)
		{
			if (source == null) {
				return "";
			}
			source.Load();

			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			// The separator goes only between entries, so ["a","b"] gives "a\r\nb" and an empty
			// source gives "".
			for (int i = 0; i < source.Count; i++) {
				if (i > 0) {
					builder.Append("\r\n");
				}
				builder.Append(source[i]);
			}
			
			return builder.ToString();
		}

		/// <summary>
		/// Saves a string source.
		/// </summary>
		/// <param name="source">The <see cref="IStringSource"/> to save.</param>
		/// <param name="strings">The strings, each string separated by a carriage
		/// return and a line feed character.</param>
		/// <remarks>The contents of <paramref name="source"/> will be replaced with
		/// <paramref name="strings"/>. Nothing is done if <paramref name="source"/>
		/// is a null reference.</remarks>
		public static void SaveStrings(IStringSource source, string strings)
		{
			if (source == null) {
				return;
			}
			// Removes the first entry until none are left. This relies on RemoveString removing
			// that entry so that Count drops.
			while (source.Count > 0) {
				source.RemoveString(source[0]);
			}

			// A limit of -1 puts no cap on the pieces, so "a\r\nb" yields "a" and "b". An empty
			// input yields a single empty string, which is then added.
			string[] lines = Strings.Split(strings, "\r\n", -1, CompareMethod.Text);
			foreach (string l in lines) {
				source.AddString(l);
			}

			source.Save();
		}
	}
}
