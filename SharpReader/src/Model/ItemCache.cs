/*
 * Holds a static array of ten cached feed contents. GetItem selects a single item by index from a
 * feed's item list, returning null when that list is null or empty.
 */
using System.Collections;

namespace SharpReader.Model {
	public class ItemCache {

		private const int CACHE_SIZE = 10;
		private static RssFeedContents[] _cache = new RssFeedContents[CACHE_SIZE];
		private ItemCache() {
		}

		public static IList GetItemsForFeed(RssFeed feed) {
			foreach (RssFeedContents feedItems in _cache) {
				
			}
			return null;
		}

		public static RssItem GetItem(RssFeed feed, int itemIndex) {
			IList items = GetItemsForFeed(feed);
			if (items == null || items.Count == 0) return null;
			// When the first entry is an error message, the index is shifted down by one; for
			// example, itemIndex 3 reads items[2].
			if (((RssItem)items[0]).IsErrorMessage) itemIndex--;
			return (RssItem)items[itemIndex];
		}
	}
}
