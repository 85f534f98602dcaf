using System.Collections;

namespace SharpReader.Util {
	public class ListHelper {
		/// <summary>
		/// A new list holding the list's elements with o inserted at index; the list itself is left
		/// as it is, so a reader going through it is not disturbed.
		/// </summary>
		public static ArrayList CopyAndInsert(ArrayList list, int index, object o) {
			ArrayList copy = new ArrayList(list.Count + 1);
			copy.AddRange(list);
			copy.Insert(index, o);
			return copy;
		}
	}
}
