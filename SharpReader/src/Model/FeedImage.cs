/*
 * A feed image's title, URL, link, size and description; XML serialization leaves out any field
 * that equals its empty-string default.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace SharpReader.Model {
	public class FeedImage {
		[DefaultValue("")] public string Title;
		[DefaultValue("")] public string Url;
		[DefaultValue("")] public string Link;
		[DefaultValue("")] public string Width;
		[DefaultValue("")] public string Height;
		[DefaultValue("")] public string Description;
	}
}
