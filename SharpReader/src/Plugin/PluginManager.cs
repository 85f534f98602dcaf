/*
 * Finds plug-in types in the assemblies of a plugins folder beside the executable and wraps each
 * one as a SharpReaderPlugin. It also turns one feed item into a small RSS 2.0 document that such
 * plug-ins can be handed. GetPlugins scans once and keeps the resulting array in static state, so
 * later calls return that same array without scanning again. BuildXmlForPlugin fills in the
 * channel and the item through AddChildElement.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using log4net;
using Syndication.Extensibility;
using SharpReader.Model;
using SharpReader.Log;

namespace SharpReader.Plugin
{
	public class PluginManager
	{
		private static readonly ILog _logger = LogWrapper.GetLogger(typeof(PluginManager));
		/// <summary>
		/// Null means no scan has finished. Once a scan completes, this holds the array, possibly
		/// empty, and nothing here resets it.
		/// </summary>
		private static SharpReaderPlugin[] _plugins = null;

		static public SharpReaderPlugin[] GetPlugins()
		{
			// If anything other than a missing directory escapes the outer try, the assignment at
			// the end is skipped and _plugins stays null. The exception then reaches the caller,
			// and the next call scans again.
			if (_plugins == null)
			{
				ArrayList plugins = new ArrayList(4);
				
				try
				{
					string execPath = Application.ExecutablePath;
					string pluginsDir = Path.Combine(Path.GetDirectoryName(execPath), "plugins");
	
					// A missing plugins folder throws DirectoryNotFoundException, which is caught
					// below, so an empty array gets cached.
					string[] files = Directory.GetFiles(pluginsDir);
					
					Assembly assembly;
					IBlogExtension blogExtension;
					IBlogThis blogThis;
					foreach(string file in files)
					{
						try
						{
							// The suffix test is case-sensitive, so a file ending in ".DLL" is
							// skipped.
							if (file.EndsWith(".dll") || file.EndsWith(".exe"))
							{
								_logger.Debug("Loading " + file);
						
								assembly = Assembly.LoadFrom(file);
						
								// If a matching type has no usable parameterless constructor,
								// CreateInstance throws and the catch abandons the rest of this
								// file. Plugins already added from the file stay in the list.
								foreach(Type type in assembly.GetTypes())
								{
									_logger.Debug("\ttype " + type);
									// This test comes first, so a type implementing both
									// interfaces is wrapped only as a BlogExtensionPlugin.
									if (typeof(IBlogExtension).IsAssignableFrom(type))
									{
										_logger.Debug("\tFound BlogExtension class!");
										blogExtension = (IBlogExtension)Activator.CreateInstance(type);
										plugins.Add(new BlogExtensionPlugin(blogExtension));
									}
									else if (typeof(IBlogThis).IsAssignableFrom(type))
									{
										_logger.Debug("\tFound BlogThis class!");
										blogThis = (IBlogThis)Activator.CreateInstance(type);
										plugins.Add(new BlogThisPlugin(blogThis));
									}
								}
							}
						}
						catch (Exception exc)
						{
							_logger.Warn("unable to handle " + file, exc);
						}
					}
				}
				catch (DirectoryNotFoundException)
				{}
				
				_plugins = (SharpReaderPlugin[])plugins.ToArray(typeof(SharpReaderPlugin));
			}

			return _plugins;
		}
		
		/// <summary>
		/// Returns an rss element with version 2.0, holding one channel built from the item's feed
		/// and one item built from the item itself.
		/// </summary>
		static public XmlDocument BuildXmlForPlugin(RssItem rssItem)
		{
			XmlDocument rssXmlDoc = new XmlDocument();
			XmlElement rssElem = rssXmlDoc.CreateElement("rss");
			rssXmlDoc.AppendChild(rssElem);
			XmlAttribute verAttr = rssXmlDoc.CreateAttribute("version");
			verAttr.AppendChild(rssXmlDoc.CreateTextNode("2.0"));
			rssElem.Attributes.Append(verAttr);

			XmlElement channelElem = rssXmlDoc.CreateElement("channel");
			rssElem.AppendChild(channelElem);

			AddChildElement(channelElem, "title", null, rssItem.GetFeed().Name, false);
			AddChildElement(channelElem, "link", null, rssItem.GetFeed().Contents.WebPageUrl, false);
			AddChildElement(channelElem, "description", null, rssItem.GetFeed().Contents.Description, false);

			XmlElement itemElem = rssXmlDoc.CreateElement("item");
			channelElem.AppendChild(itemElem);

			AddChildElement(itemElem, "title", null, rssItem.Title, false);
			AddChildElement(itemElem, "link", null, rssItem.Link, false);
			AddChildElement(itemElem, "description", null, rssItem.Description, false);
			// The date element gets the dc prefix bound to the Dublin Core namespace, formatted as
			// date, T, time and offset.
			AddChildElement(itemElem, "dc:date", "http://purl.org/dc/elements/1.1/", rssItem.PubDate.ToString("yyyy-MM-ddTHH:mm:sszzzz"), false);

			return rssXmlDoc;
		}
		
		/// <summary>
		/// itemElement may be the channel as well as an item, and a null nameSpace gives an element
		/// in no namespace. Every call here passes false for useCData, so contents become text
		/// nodes that are escaped when the document is written.
		/// </summary>
		static private void AddChildElement(XmlElement itemElement, string qualifiedName, string nameSpace, string contents, bool useCData)
		{
			XmlDocument doc = itemElement.OwnerDocument;
			XmlElement element = doc.CreateElement(qualifiedName, nameSpace);
			if (useCData)
				element.AppendChild(doc.CreateCDataSection(contents));
			else
				element.AppendChild(doc.CreateTextNode(contents));
			itemElement.AppendChild(element);
		}
	}
}
