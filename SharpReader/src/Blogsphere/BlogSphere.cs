/*
 * Keeps a process-wide, in-memory cross-reference of feed items, so a reader can show which items
 * a post links to, which items link back to it, and which items share its URL. AddFeed and AddItem
 * fill three static hashtables: one keyed by item, one keyed by identifying URL and one keyed by
 * linked URL. RemoveFeed and RemoveItem undo those entries, and both the add and remove paths
 * recurse into an item's comment feed. The query methods only read the tables, dropping anything
 * in the caller's exclude list. Every access to the tables happens under a lock on
 * typeof(BlogSphere).
 */
namespace SharpReader.Blogsphere;

using System;
using System.Collections;
using System.Reflection;
using SharpReader.Util;
using SharpReader.Model;
using SharpReader.Log;

public class BlogSphere
{
	/// <summary>
	/// Written to only by AddItem, which logs and swallows any failure while indexing an item.
	/// </summary>
	private static readonly log4net.ILog _logger = LogWrapper.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	/// <summary>
	/// Maps each indexed item to the AHref values from its description that lead elsewhere. Having
	/// a key here, even with an empty list, is what marks an item as indexed.
	/// </summary>
	private static Hashtable _rssItem_2_ahrefsInDescription = [];
	/// <summary>
	/// Maps an item's Link, and its permalink guid when that differs, to every item it identifies.
	/// A list with more than one entry means several items share the URL.
	/// </summary>
	private static Hashtable _identifyingUrl_2_rssItem = [];
	/// <summary>
	/// Maps an absolute URL to the items whose description links to it, which is how responses are
	/// found.
	/// </summary>
	private static Hashtable _url_2_rssItemThatLinksToIt = [];
	/// <summary>
	/// Returned for early exits so callers get a non-null list they cannot modify.
	/// </summary>
	public static readonly IList EMPTY_LIST = ArrayList.ReadOnly(new ArrayList(0));
	private const bool DISABLED = false;

	private static string normalizeUrl(string url)
	{
		string normalized = url.ToLower();
		if (normalized.EndsWith("/"))
			normalized = normalized.Substring(0, normalized.Length - 1);
		if (normalized.StartsWith("http://www."))
			normalized = "http://" + normalized.Substring(11);

		return normalized;
	}

	public static void Clear()
	{
		lock (typeof(BlogSphere))
		{
			_rssItem_2_ahrefsInDescription.Clear();
			_identifyingUrl_2_rssItem.Clear();
			_url_2_rssItemThatLinksToIt.Clear();
		}
	}

	public static void RemoveFeed(RssFeed feed)
	{
		lock (typeof(BlogSphere))
		{
			// RemoveItem takes the same lock again, which is allowed because Monitor locks are
			// reentrant.
			foreach (RssItem item in feed.Contents.Items)
				RemoveItem(item);
		}
	}

	/// <summary>
	/// Removes the key once its list is empty, so lookups return null rather than an empty list. A
	/// null key is ignored because GetGuidLink often returns null.
	/// </summary>
	private static void RemoveKeyAndValueFromHashtable(Hashtable aHashtable, object aKey, object aValue)
	{
		if (aKey == null) return;

		IList values = (IList)aHashtable[aKey];
		if (values != null)
		{
			values.Remove(aValue);
			if (values.Count == 0)
				aHashtable.Remove(aKey);
		}
	}

	public static void RemoveItem(RssItem rssItem)
	{
		lock (typeof(BlogSphere))
		{
			IList ahrefsInDescription = (IList)_rssItem_2_ahrefsInDescription[rssItem];
			// AddItem always creates this entry, so an item without one has nothing else to clean
			// up in the other two tables.
			if (ahrefsInDescription != null)
			{
				_rssItem_2_ahrefsInDescription.Remove(rssItem);
				foreach (AHref ahref in ahrefsInDescription)
					RemoveKeyAndValueFromHashtable(_url_2_rssItemThatLinksToIt, ahref.Link, rssItem);

				RemoveKeyAndValueFromHashtable(_identifyingUrl_2_rssItem, rssItem.Link, rssItem);
				RemoveKeyAndValueFromHashtable(_identifyingUrl_2_rssItem, GetGuidLink(rssItem), rssItem);

				_rssItem_2_ahrefsInDescription.Remove(rssItem);
			}

			// Runs even for unindexed items, so comment feeds are removed recursively.
			if (rssItem.CommentFeedContents != null)
				RemoveFeed(rssItem.CommentFeedContents.Feed);
		}
	}

	public static void AddFeed(RssFeed feed)
	{
		lock (typeof(BlogSphere))
		{
			foreach (RssItem item in feed.Contents.Items)
				AddItem(item);
		}
	}

	/// <summary>
	/// Returns the guid only when it is a permalink that differs from Link, so the same URL is
	/// never indexed twice for one item.
	/// </summary>
	static string GetGuidLink(RssItem item)
	{
		if (item.Guid != null && item.Guid.IsPermaLink && item.Guid.Value != item.Link)
			return item.Guid.Value;
		else
			return null;
	}

	/// <summary>
	/// Creates and stores an empty list with capacity 4 when the key is missing, so the caller
	/// always gets a list it can add to.
	/// </summary>
	private static IList GetValueListForKey(Hashtable aHashtable, object aKey)
	{
		IList values = (IList)aHashtable[aKey];
		if (values == null)
		{
			values = new ArrayList(4);
			aHashtable.Add(aKey, values);
		}
		return values;
	}

	private static void AddKeyAndValueToHashtable(Hashtable aHashtable, object aKey, object aValue)
	{
		// Skips duplicates, so each list acts as a set.
		if (aKey == null || aValue == null) return;

		IList values = GetValueListForKey(aHashtable, aKey);
		if (!values.Contains(aValue))
			values.Add(aValue);
	}

	static void AddItem(RssItem item)
	{
		try
		{
			// Deleted items and error messages are skipped too, so they never appear in any table.
			if (item.Link == null || item.Link.Length == 0 ||
				item.IsDeleted || item.IsErrorMessage)
			{
				// We don't know how to identify these items, so ignore them
				return;
			}

			string item_guid_link = GetGuidLink(item);

			lock (typeof(BlogSphere))
			{
				// Remove if already exists
				RemoveItem(item);

				AddKeyAndValueToHashtable(_identifyingUrl_2_rssItem, item.Link, item);
				AddKeyAndValueToHashtable(_identifyingUrl_2_rssItem, GetGuidLink(item), item);

				IList ahrefsInDescription = GetValueListForKey(_rssItem_2_ahrefsInDescription, item);

				// Get urls in description
				IList ahrefs = MLHelper.FindLinks(item.Description);

				Uri url_root = new Uri(item.GetFeed().Url);
				Uri url_item = new Uri(url_root, item.Link);

				foreach (AHref ahref in ahrefs)
				{
					string ahref_link = ahref.Link;

					// Ignore mailto: and ftp: links
					if (ahref_link.StartsWith("mailto:") || ahref_link.StartsWith("ftp://"))
						continue;

					try
					{
						string url_absolute;
						if (ahref_link.StartsWith("http://"))
							url_absolute = ahref_link;
						else
						{
							url_absolute = new Uri(url_item, ahref_link).AbsoluteUri;
							ahref.Link = url_absolute; // ahref.Link is read by other places, so update it
						}

						// Skips links back to the item itself and repeats of a URL already
						// recorded.
						if (url_absolute != item.Link && url_absolute != item_guid_link &&
							!System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<AHref>(ahrefsInDescription), a => a.Link == url_absolute))
						{
							ahrefsInDescription.Add(ahref);
							AddKeyAndValueToHashtable(_url_2_rssItemThatLinksToIt, url_absolute, item);
						}
					}
					catch (System.UriFormatException)
					{
						// An href that cannot be parsed is dropped while the remaining links are
						// still indexed.
						continue;
					}
				}
			}
		}
		catch (Exception exc)
		{
			// The comment feed below is still added after an exception is logged here.
			_logger.Error("problem adding item\n" + item.Description + "\n\n", exc);
		}

		// Add comment item too
		if (item.CommentFeedContents != null)
			AddFeed(item.CommentFeedContents.Feed);
	}

	/// <summary>
	/// Collects the Link and differing guid link of every excluded item as keys. The values stay
	/// null because only key lookups are used.
	/// </summary>
	private static Hashtable GetItemUrls(IList rssItems)
	{
		Hashtable urls = [];
		foreach (ILinkable linkable in rssItems)
		{
			string link = linkable.Link;
			if (link != null && !urls.ContainsKey(link))
				urls.Add(link, null);

			if (linkable is RssItem item)
			{
				string item_guid_link = GetGuidLink(item);
				if (item_guid_link != null && !urls.ContainsKey(item_guid_link))
					urls.Add(item_guid_link, null);
			}
		}
		return urls;
	}

	/// <summary>
	/// Returns the indexed items that this item's description links to, skipping URLs that belong
	/// to excluded items. The result has no duplicates and is sorted by RssItem's own ordering.
	/// </summary>
	public static IList GetLinks(RssItem rssItem, IList excludeItems)
	{
		if (rssItem.IsDeleted)
			return EMPTY_LIST;

		lock (typeof(BlogSphere))
		{
			IList ahrefsInDescription = (IList)_rssItem_2_ahrefsInDescription[rssItem];
			if (ahrefsInDescription == null)
				return EMPTY_LIST;

			Hashtable itemUrls = GetItemUrls(excludeItems);

			ArrayList itemLinks = new ArrayList(ahrefsInDescription.Count);
			foreach (AHref ahref in ahrefsInDescription)
			{
				if (!itemUrls.ContainsKey(ahref.Link))
				{
					IList links = (IList)_identifyingUrl_2_rssItem[ahref.Link];
					if (links != null)
					{
						foreach (RssItem link in links)
							if (!itemLinks.Contains(link))
								itemLinks.Add(link);
					}
				}
			}

			itemLinks.Sort();

			return itemLinks;
		}
	}

	/// <summary>
	/// Returns the items whose descriptions link to this item's Link or guid link, minus excluded
	/// items, with no duplicates.
	/// </summary>
	public static IList GetResponseItems(RssItem rssItem, IList excludeItems)
	{
		if (rssItem.IsDeleted)
			return EMPTY_LIST;

		lock (typeof(BlogSphere))
		{
			ArrayList itemResponses = new ArrayList(4);

			string url = rssItem.Link;
			if (url != null && url.Length > 0)
			{
				IList items = (IList)_url_2_rssItemThatLinksToIt[url];
				if (items != null)
				{
					foreach (RssItem item in items)
						if (!excludeItems.Contains(item) && !itemResponses.Contains(item))
							itemResponses.Add(item);
				}
			}

			// Get guid link too
			string item_guid_link = GetGuidLink(rssItem);
			if (item_guid_link != null)
			{
				IList items = (IList)_url_2_rssItemThatLinksToIt[item_guid_link];
				if (items != null)
				{
					foreach (RssItem item in items)
						if (!excludeItems.Contains(item) && !itemResponses.Contains(item))
							itemResponses.Add(item);
				}
			}

			itemResponses.Sort();

			return itemResponses;
		}
	}

	/// <summary>
	/// The URL must match the stored absolute string exactly; no normalization happens here.
	/// </summary>
	public static IList GetResponseItems(string url, IList excludeItems)
	{
		lock (typeof(BlogSphere))
		{
			ArrayList itemResponses = new ArrayList(4);

			if (url != null && url.Length > 0)
			{
				IList items = (IList)_url_2_rssItemThatLinksToIt[url];
				if (items != null)
				{
					foreach (RssItem item in items)
						if (!excludeItems.Contains(item) && !itemResponses.Contains(item))
							itemResponses.Add(item);
				}
			}

			itemResponses.Sort();

			return itemResponses;
		}
	}


	/// <summary>
	/// Returns links to URLs that identify no known item but are also linked by at least one other
	/// non-excluded item. The result is sorted with AHrefTextComparer.
	/// </summary>
	public static IList GetNonItemLinks(RssItem rssItem, IList excludeItems)
	{
		if (rssItem.IsDeleted)
			return EMPTY_LIST;

		lock (typeof(BlogSphere))
		{
			IList ahrefsInDescription = (IList)_rssItem_2_ahrefsInDescription[rssItem];
			if (ahrefsInDescription == null)
				return EMPTY_LIST;

			Hashtable itemUrls = GetItemUrls(excludeItems);

			ArrayList extItemLinks = new ArrayList(ahrefsInDescription.Count);
			foreach (AHref ahref in ahrefsInDescription)
			{
				if (!itemUrls.Contains(ahref.Link))
				{
					IList links = (IList)_identifyingUrl_2_rssItem[ahref.Link];
					if (links == null)
					{
						IList items = (IList)_url_2_rssItemThatLinksToIt[ahref.Link];
						if (items != null)
						{
							foreach (RssItem item in items)
								if (item != rssItem && !excludeItems.Contains(item) && !extItemLinks.Contains(ahref))
								{
									extItemLinks.Add(ahref);
									// One qualifying co-linker is enough, so the loop stops after
									// the link is added.
									break;
								}
						}
					}
				}
			}

			extItemLinks.Sort(new AHrefTextComparer());

			return extItemLinks;
		}
	}

	/// <summary>
	/// Returns other items sharing this item's Link or guid link.
	/// </summary>
	public static IList GetIndenticalItems(RssItem rssItem, IList excludeItems)
	{
		if (rssItem.IsDeleted || rssItem.IsErrorMessage)
			return EMPTY_LIST;

		lock (typeof(BlogSphere))
		{
			ArrayList identicalItems = new ArrayList(4);

			string url = rssItem.Link;
			if (url != null && url.Length > 0)
			{
				IList identicalItemList = (IList)_identifyingUrl_2_rssItem[url];
				// A count above 1 is required because the list always contains rssItem itself.
				if (identicalItemList?.Count > 1)
				{
					foreach (RssItem item in identicalItemList)
						if (item != rssItem && !excludeItems.Contains(item) && !identicalItems.Contains(item))
							identicalItems.Add(item);
				}
			}

			// Get guid link too
			string item_guid_link = GetGuidLink(rssItem);
			if (item_guid_link != null)
			{
				IList identicalItemList = (IList)_identifyingUrl_2_rssItem[item_guid_link];
				if (identicalItemList?.Count > 1)
				{
					foreach (RssItem item in identicalItemList)
						if (item != rssItem && !excludeItems.Contains(item) && !identicalItems.Contains(item))
							identicalItems.Add(item);
				}
			}

			identicalItems.Sort();

			return identicalItems;
		}
	}

	/// <summary>
	/// Answers whether any of the other queries would return something, returning at the first hit
	/// without building lists.
	/// </summary>
	public static bool HasLinksOrResponses(RssItem rssItem, IList excludeItems)
	{
		if (rssItem.IsDeleted || rssItem.IsErrorMessage)
			return false;

		lock (typeof(BlogSphere))
		{
			IList ahrefsInDescription = (IList)_rssItem_2_ahrefsInDescription[rssItem];
			if (ahrefsInDescription != null)
			{
				Hashtable itemUrls = GetItemUrls(excludeItems);

				foreach (AHref ahref in ahrefsInDescription)
				{
					if (!itemUrls.ContainsKey(ahref.Link))
					{
						// Check for links first
						IList linkList = (IList)_identifyingUrl_2_rssItem[ahref.Link];
						if (linkList?.Count > 0) return true;

						// Check for responses
						IList responseList = (IList)_url_2_rssItemThatLinksToIt[ahref.Link];
						// rssItem is itself one of the linkers of its own hrefs, so at least two
						// entries are needed before another linker can exist.
						if (responseList?.Count > 1)
						{
							foreach (RssItem item in responseList)
								if (item != rssItem && !excludeItems.Contains(item)) return true;
						}
					}
				}
			}

			// Check for identical items
			string url = rssItem.Link;
			if (url != null && url.Length > 0)
			{
				// Check for identical items
				IList identicalItemList = (IList)_identifyingUrl_2_rssItem[url];
				if (identicalItemList?.Count > 1)
				{
					foreach (RssItem item in identicalItemList)
						if (item != rssItem && !excludeItems.Contains(item)) return true;
				}

				// Check for responses
				IList responses = (IList)_url_2_rssItemThatLinksToIt[url];
				if (responses != null)
				{
					foreach (RssItem item in responses)
						if (item != rssItem && !excludeItems.Contains(item)) return true;
				}
			}

			// Check for identical items using guid link
			string item_guid_link = GetGuidLink(rssItem);
			if (item_guid_link != null)
			{
				// Check for identical items
				IList identicalItemList = (IList)_identifyingUrl_2_rssItem[item_guid_link];
				if (identicalItemList?.Count > 1)
				{
					foreach (RssItem item in identicalItemList)
						if (item != rssItem && !excludeItems.Contains(item)) return true;
				}

				// Check for responses
				IList responses = (IList)_url_2_rssItemThatLinksToIt[item_guid_link];
				if (responses != null)
				{
					foreach (RssItem item in responses)
						if (item != rssItem && !excludeItems.Contains(item)) return true;
				}
			}

			return false;
		}
	}
}
