using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;

namespace SharpReader.Util {
	/// <summary>
	/// String helpers for the markup (XML and HTML) found in feeds and web pages.
	/// </summary>
	public class MLHelper {
		private static readonly Regex XML_ENTITY_REGEX = new Regex("&(?:(lt|gt|quot|apos|amp)|#([0-9]+)|#[xX]([0-9a-fA-F]+));", RegexOptions.Compiled);
		private static readonly Regex TAG_REGEX = new Regex("[<][^<>]*[>]", RegexOptions.Compiled);
		private static readonly Regex COMMENT_REGEX = new Regex("<!--.*?-->", RegexOptions.Compiled | RegexOptions.Singleline);
		private static readonly Regex DANGEROUS_TAGS_REGEX = new Regex(@"\<(?:script|object|meta|body|embed)[\s\>]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		// An '&' that starts no entity or character reference.
		private static readonly Regex UNESCAPED_AMPERSAND_REGEX = new Regex("&(?!(?:[a-zA-Z][a-zA-Z0-9]*|#[0-9]+|#[xX][0-9a-fA-F]+);)", RegexOptions.Compiled);
		// Group 1 holds the target in all three forms (double quotes, single quotes, unquoted).
		private static readonly Regex HTML_A_HREF_REGEX = new Regex("<a\\s([^>]+\\s)?href\\s*=\\s*(?:\"(?<1>[^\"]*)\"|'(?<1>[^']*)'|(?<1>\\S+))(\\s[^>]+)?>(?<text>.*?)</a\\s*>",
			RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

		/// <summary>
		/// Resolves the XML entities and character references in one pass, so "&amp;amp;lt;" gives "&amp;lt;".
		/// </summary>
		public static string ResolveXmlEntities(string s) {
			return XML_ENTITY_REGEX.Replace(s, new MatchEvaluator(ResolveXmlEntity));
		}

		private static string ResolveXmlEntity(Match match) {
			try {
				if (match.Groups[2].Success)
					return char.ConvertFromUtf32(int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
				if (match.Groups[3].Success)
					return char.ConvertFromUtf32(int.Parse(match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
			} catch (Exception) {
				return match.Value;
			}
			switch (match.Groups[1].Value) {
				case "lt": return "<";
				case "gt": return ">";
				case "quot": return "\"";
				case "apos": return "'";
				default: return "&";
			}
		}

		/// <summary>
		/// Resolves HTML named entities and character references, for showing text as plain text.
		/// </summary>
		public static string ResolveHtmlEntities(string s) {
			return HttpUtility.HtmlDecode(s);
		}

		public static string RemoveTags(string s) {
			return TAG_REGEX.Replace(s, "");
		}

		/// <summary>
		/// Turns the '&lt;' of script, object, meta, body and embed tags into "&amp;lt;". Returns the same
		/// string instance when there is none.
		/// </summary>
		public static string RemoveDangerousTags(string s) {
			if (!DANGEROUS_TAGS_REGEX.IsMatch(s)) return s;
			return DANGEROUS_TAGS_REGEX.Replace(s, new MatchEvaluator(DeactivateTag));
		}

		private static string DeactivateTag(Match match) {
			return "&lt;" + match.Value.Substring(1);
		}

		/// <summary>
		/// Makes text show literally in a page: no '&lt;' opens a tag.
		/// </summary>
		public static string DeactivateTags(string s) {
			return s.Replace("<", "&lt;");
		}

		public static string StripComments(string html) {
			return COMMENT_REGEX.Replace(html, "");
		}

		/// <summary>
		/// The value of the attribute of that name (in any case) in a tag's text, quoted or not; null when absent.
		/// </summary>
		public static string GetHtmlTagAttribute(string tagText, string attributeName) {
			Match match = Regex.Match(tagText, "\\s" + Regex.Escape(attributeName) + "\\s*=\\s*(?:\"(?<v>[^\"]*)\"|'(?<v>[^']*)'|(?<v>[^\\s>]+))", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			return match.Success ? match.Groups["v"].Value : null;
		}

		/// <summary>
		/// Escapes each '&amp;' that starts no entity. Returns the same string instance when there is none.
		/// </summary>
		public static string FixUnescapeAmpersands(string s) {
			if (!UNESCAPED_AMPERSAND_REGEX.IsMatch(s)) return s;
			return UNESCAPED_AMPERSAND_REGEX.Replace(s, "&amp;");
		}

		/// <summary>
		/// One AHref for each &lt;a href&gt;...&lt;/a&gt; in the html, in order.
		/// </summary>
		public static IList FindLinks(string html) {
			ArrayList links = new ArrayList();
			if (html == null)
				return links;
			for (Match match = HTML_A_HREF_REGEX.Match(html); match.Success; match = match.NextMatch())
				links.Add(new AHref(match.Groups[1].Value, match.Groups["text"].Value));
			return links;
		}
	}
}
