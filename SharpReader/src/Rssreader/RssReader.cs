/*
 * Turns an RSS or RDF feed read from a stream or text reader into an RssFeedContents object,
 * walking the XML forward-only with one XmlTextReader. ReadRss checks the root element, then hands
 * each channel, item and image element to its own reader method, and ReadChannel does the same for
 * the elements inside a channel. Every one of these methods starts on its element's start tag and
 * leaves the reader just past its end tag, so the caller's loop can carry on from there. All
 * element and namespace names are compared by reference against strings interned in one shared
 * name table. Any element a method does not consume is skipped.
 */
namespace SharpReader.Rssreader {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using System.Xml;
	using log4net;
	using SharpReader.Log;
	using SharpReader.Model;
	using SharpReader.Util;
	using System.Collections;
	using System.Globalization;

	/// <summary>
	/// Holds the result of the most recent parse in _rssFeedContents, which is replaced on each
	/// ReadRss call. The nested read methods write into it directly rather than returning their
	/// results.
	/// </summary>
	public class RssReader {
		/// <summary>
		/// Returns the contents built by the last ReadRss call, or null if ReadRss has never been
		/// called on this instance.
		/// </summary>
		public RssFeedContents FeedContents {
			get {
				return _rssFeedContents;
			}
		}

		/// <summary>
		/// Wraps the text in an XmlTextReader built on the shared name table, so that the reference
		/// comparisons in the private ReadRss match.
		/// </summary>
		public RssFeedContents ReadRss(TextReader textReader) {
			XmlTextReader xmlReader = new XmlTextReader(textReader, _rssNameTable.NameTable);
			return ReadRss(xmlReader);
		}

		/// <summary>
		/// Same as the TextReader overload, but the XmlTextReader detects the encoding from the
		/// byte stream.
		/// </summary>
		public RssFeedContents ReadRss(Stream stream) {
			XmlTextReader xmlReader = new XmlTextReader(stream, _rssNameTable.NameTable);
			return ReadRss(xmlReader);
		}

		/// <summary>
		/// Any element, namespace or end-tag mismatch below the root is skipped or logged rather
		/// than thrown, so only a broken document or a wrong root element raises
		/// IllegalDocumentTypeException.
		/// </summary>
		private RssFeedContents ReadRss(XmlTextReader xmlReader) {
			// With no resolver, external resources such as DTDs are not fetched. Whitespace nodes
			// are suppressed so that MoveToContent and the loops below only stop on elements and
			// end tags.
			xmlReader.XmlResolver = null;
			xmlReader.WhitespaceHandling = WhitespaceHandling.None;

			try {
				// MoveToContent throws if the input is not well-formed at its start, and that
				// error is wrapped in IllegalDocumentTypeException with the original as the inner
				// exception.
				xmlReader.MoveToContent();
			} catch (Exception e) {
				throw new IllegalDocumentTypeException("Not a valid xml document", null, e);
			}
			
			// The name is held as Object so that != compares references. This works only because
			// the reader atomizes names in the same table that supplies the Intern values.
			Object localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternRss 
				&& localName != _rssNameTable.InternRDF
				&& localName != _rssNameTable.InternRdf) {
				throw new IllegalDocumentTypeException("Undefined root element: " + localName, (String)localName, null);
			}
			
			// An xml:base on the root becomes the starting base, and nested elements can override
			// it for their own subtree.
			string xmlBase = UpdateXmlBase(xmlReader, null);
			
			// A fresh container is made on every call, so a second call does not add to the
			// previous feed's items.
			_rssFeedContents = new RssFeedContents();
			// Each item takes this value as its ParseDate and then lowers it by one millisecond.
			// Items are dated in document order even when the feed gives no dates.
			DateTime defaultDate = DateTime.Now;
			
			// Steps off the root start tag onto its first child element, or onto the root end tag
			// if it has no children.
			xmlReader.Read();
			xmlReader.MoveToContent();

			// Loops over the root's children until the root end tag, or until the input ends.
			while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None) {
				int lineNumber = xmlReader.LineNumber;
				int linePosition = xmlReader.LinePosition;
				Object nameSpace = xmlReader.NamespaceURI;
				localName = xmlReader.LocalName;

				// Items and images are accepted directly under the root as well as inside channel,
				// since RDF-style feeds place them as siblings of channel. Each element counts
				// only when its namespace is empty or one of the listed RSS namespaces.
				if (localName == _rssNameTable.InternChannel) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						ReadChannel(xmlReader, xmlBase, ref defaultDate);
					}
				} else if (localName == _rssNameTable.InternItem) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						// ReadItem returns null for an empty item element, and no item is added in
						// that case.
						RssItem item = ReadItem(xmlReader, xmlBase, ref defaultDate);
						if (item != null) {
							item.SetFeedContents(_rssFeedContents);
							_rssFeedContents.Items.Add(item);
						}
					}
				} else if (localName == _rssNameTable.InternImage) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						ReadImage(xmlReader, xmlBase);
					}
				}
				
				// Every handler that consumes an element moves the reader. If the position is
				// still the same, nothing was read, and Skip jumps over the whole subtree so the
				// loop cannot spin on one node. This also covers empty elements that the handlers
				// return from without moving.
				if (xmlReader.LineNumber == lineNumber && xmlReader.LinePosition == linePosition) {
					// this node wasn't handled
					xmlReader.Skip();
				}
			}

			// A wrong closing tag here is only logged, and the contents read so far are still
			// returned.
			localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternRss 
				&& localName != _rssNameTable.InternRDF
				&& localName != _rssNameTable.InternRdf) {
				_logger.Error("Tag name was supposed to be rss or RDF, but is " + localName + "\n");
			}

			// Moves past the root end tag. At end of input the node type is None, and nothing is
			// read.
			if (xmlReader.NodeType == XmlNodeType.EndElement) {
				xmlReader.Read();
			}
			
			return _rssFeedContents;
		}
		
		/// <summary>
		/// Returns the element's xml:base attribute when present, otherwise the inherited base. It
		/// must be called while the reader is still on the start tag, where the attributes are
		/// readable.
		/// </summary>
		private static string UpdateXmlBase(XmlTextReader xmlReader, string currentXmlBase) {
			string newXmlBase = xmlReader.GetAttribute("xml:base");
			return newXmlBase != null ? newXmlBase : currentXmlBase;
		}
		
		/// <summary>
		/// Reads the children of a channel into the shared feed contents. When the same child
		/// appears twice, the later one overwrites the earlier, except that items are appended.
		/// </summary>
		private void ReadChannel(XmlTextReader xmlReader, string xmlBase, ref DateTime defaultDate) {
			// An empty channel element is left where it is, and the caller's position check then
			// skips it.
			if (xmlReader.IsEmptyElement) {
				return;
			}
			xmlBase = UpdateXmlBase(xmlReader, xmlBase);
			
			xmlReader.Read();
			xmlReader.MoveToContent();

			Object localName;
			// Same child loop as in ReadRss: runs to the channel end tag and skips any child that
			// is not handled.
			while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None) {
				int lineNumber = xmlReader.LineNumber;
				int linePosition = xmlReader.LinePosition;
				Object nameSpace = xmlReader.NamespaceURI;
				localName = xmlReader.LocalName;

				// Items nested in the channel are treated exactly like items found directly under
				// the root, and both go into the same item list.
				if (localName == _rssNameTable.InternItem) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						RssItem item = ReadItem(xmlReader, xmlBase, ref defaultDate);
						if (item != null) {
							item.SetFeedContents(_rssFeedContents);
							_rssFeedContents.Items.Add(item);
						}
					}
				} else if (localName == _rssNameTable.InternTitle) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						// ReadTagContentsSafe consumes the whole title element, which moves the
						// reader and so stops the position check from skipping it again.
						_rssFeedContents.Title = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternDescription) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {						
						_rssFeedContents.Description = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternLink) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						_rssFeedContents.WebPageUrl = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternImage) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						ReadImage(xmlReader, xmlBase);
					}
				} else if (localName == _rssNameTable.InternSkipHours) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						// Only the last skipHours element is kept, and an empty one gives an empty
						// array rather than null.
						_rssFeedContents.SkipHours = ReadSkipHours(xmlReader);
					}
				} else if (localName == _rssNameTable.InternSkipDays) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						_rssFeedContents.SkipDays = ReadSkipDays(xmlReader);
					}
				}

				// Skips any channel child that none of the branches above consumed.
				if (xmlReader.LineNumber == lineNumber && xmlReader.LinePosition == linePosition) {
					// this node wasn't handled
					xmlReader.Skip();
				}
			}

			// A mismatched end tag is logged only, and the closing Read below runs anyway.
			localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternChannel) {
				_logger.Error("Tag name was supposed to be Channel, but is " + localName + "\n");
			}

			if (xmlReader.NodeType == XmlNodeType.EndElement) {
				xmlReader.Read();
			}
		}

		/// <summary>
		/// Collects the hour children of a skipHours element as a sorted array of ints. Entries
		/// that cannot be parsed or are out of range are dropped with a warning, and duplicates are
		/// kept.
		/// </summary>
		private int[] ReadSkipHours(XmlTextReader xmlReader) {
			// An empty element returns before any Read, so the caller's position check skips it.
			if (xmlReader.IsEmptyElement) {
				return new int[0];
			}

			// The capacity of 24 covers one entry per hour of the day.
			ArrayList skipHours = new ArrayList(24);

			xmlReader.Read();
			xmlReader.MoveToContent();

			Object localName;
			while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None) {
				int lineNumber = xmlReader.LineNumber;
				int linePosition = xmlReader.LinePosition;
				localName = xmlReader.LocalName;
				
				// Hour children are matched by local name only. Their namespace is not checked,
				// unlike the channel-level elements.
				if (localName == _rssNameTable.InternHour) {
					string hourString = ReadTagContents(xmlReader, false);
					try {
						// Convert.ToInt32 throws on an empty or non-numeric string. The catch
						// below logs it and moves on to the next child.
						int hour = Convert.ToInt32(hourString);
						// Accepts hours 0 through 23. For example "24" and "-1" are both rejected
						// with a warning.
						if (hour >= 0 && hour <= 23) {
							skipHours.Add(hour);
						} else {
							_logger.Warn("SkipHours value of " + hour + " is out of range");
						}
					} catch (Exception e) {
						_logger.Warn("Unable to parse skipHours value of " + hourString + "\n" + e);
					}
				}
				
				if (xmlReader.LineNumber == lineNumber && xmlReader.LinePosition == linePosition) {
					// this node wasn't handled
					xmlReader.Skip();
				}
			}

			localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternSkipHours) {
				_logger.Error("Tag name was supposed to be skipHours, but is " + localName + "\n");
			}

			if (xmlReader.NodeType == XmlNodeType.EndElement) {
				xmlReader.Read();
			}

			// Sorted ascending, so the children "22", "3", "22" give [3, 22, 22].
			int[] retValue = (int[])skipHours.ToArray(typeof(int));
			Array.Sort(retValue);
			return retValue;
		}

		/// <summary>
		/// Collects the day children of a skipDays element as a sorted DayOfWeek array, matching
		/// day names without regard to case and skipping unknown names with a warning.
		/// </summary>
		private DayOfWeek[] ReadSkipDays(XmlTextReader xmlReader) {
			if (xmlReader.IsEmptyElement) {
				return new DayOfWeek[0];
			}

			ArrayList skipDays = new ArrayList(7);

			xmlReader.Read();
			xmlReader.MoveToContent();

			Object localName;
			while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None) {
				int lineNumber = xmlReader.LineNumber;
				int linePosition = xmlReader.LinePosition;
				localName = xmlReader.LocalName;
				
				// Day children are likewise matched by local name without a namespace check.
				if (localName == _rssNameTable.InternDay) {
					string day = ReadTagContents(xmlReader, false);
					// Lowercasing makes "Monday", "MONDAY" and "monday" all match. Surrounding
					// whitespace is already trimmed by ReadTagContents.
					switch (day.ToLower()) {
						case "monday": 
							skipDays.Add(DayOfWeek.Monday);
							break;
						case "tuesday": 
							skipDays.Add(DayOfWeek.Tuesday);
							break;
						case "wednesday": 
							skipDays.Add(DayOfWeek.Wednesday);
							break;
						case "thursday": 
							skipDays.Add(DayOfWeek.Thursday);
							break;
						case "friday": 
							skipDays.Add(DayOfWeek.Friday);
							break;
						case "saturday": 
							skipDays.Add(DayOfWeek.Saturday);
							break;
						case "sunday": 
							skipDays.Add(DayOfWeek.Sunday);
							break;
						default:
							_logger.Warn("Unknown SkipDay: " + day);
							break;
					}
				}
				
				if (xmlReader.LineNumber == lineNumber && xmlReader.LinePosition == linePosition) {
					// this node wasn't handled
					xmlReader.Skip();
				}
			}

			localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternSkipDays) {
				_logger.Error("Tag name was supposed to be skipDays, but is " + localName + "\n");
			}

			if (xmlReader.NodeType == XmlNodeType.EndElement) {
				xmlReader.Read();
			}

			// Sorting follows the enum values, in which Sunday is 0. So "Saturday", "Sunday",
			// "Monday" become [Sunday, Monday, Saturday].
			DayOfWeek[] retValue = (DayOfWeek[])skipDays.ToArray(typeof(DayOfWeek));
			Array.Sort(retValue);
			return retValue;
		}

		/// <summary>
		/// Reads an image element's children into a new FeedImage and stores it on the feed,
		/// replacing any image read earlier. Width and height are kept as the raw text.
		/// </summary>
		private void ReadImage(XmlTextReader xmlReader, string xmlBase) {
			if (xmlReader.IsEmptyElement) {
				return;
			}
			xmlBase = UpdateXmlBase(xmlReader, xmlBase);

			// The image is only assigned at the end, so an empty image element leaves the feed's
			// image unchanged.
			FeedImage image = new FeedImage();
			
			xmlReader.Read();
			xmlReader.MoveToContent();

			Object localName;
			while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None) {
				int lineNumber = xmlReader.LineNumber;
				int linePosition = xmlReader.LinePosition;
				Object nameSpace = xmlReader.NamespaceURI;
				localName = xmlReader.LocalName;
				
				// Unlike the other loops, the namespace is checked first and then the name.
				// Children in any other namespace fall through to the skip below.
				if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
					if (localName == _rssNameTable.InternTitle) {
						image.Title = ReadTagContentsSafe(xmlReader, false);
					} else if (localName == _rssNameTable.InternUrl) {
						image.Url = ReadTagContentsSafe(xmlReader, false);
					} else if (localName == _rssNameTable.InternLink) {						
						image.Link = ReadTagContentsSafe(xmlReader, false);
					} else if (localName == _rssNameTable.InternWidth) {						
						image.Width = ReadTagContentsSafe(xmlReader, false);
					} else if (localName == _rssNameTable.InternHeight) {						
						image.Height = ReadTagContentsSafe(xmlReader, false);
					} else if (localName == _rssNameTable.InternDescription) {						
						image.Description = ReadTagContentsSafe(xmlReader, false);
					}
				}
				
				if (xmlReader.LineNumber == lineNumber && xmlReader.LinePosition == linePosition) {
					// this node wasn't handled
					xmlReader.Skip();
				}
			}

			localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternImage) {				
				_logger.Error("Tag name was supposed to be image, but is " + localName + "\n");
			}

			if (xmlReader.NodeType == XmlNodeType.EndElement) {
				xmlReader.Read();
			}

			// A non-empty image element is stored even if none of its known children were present.
			_rssFeedContents.Image = image;
		}

		/// <summary>
		/// Returns an element's inner markup as trimmed text and leaves the reader after the
		/// element. In plain mode, entities are resolved outside CDATA sections and CDATA contents
		/// are kept as written. In XHTML mode only &amp;apos; is replaced.
		/// </summary>
		private string ReadTagContents(XmlTextReader xmlReader, bool isXHtml) {
			// The empty-element case returns "" without moving the reader. Callers that rely on
			// the position check therefore see such an element skipped afterwards.
			if (xmlReader.IsEmptyElement) {
				return String.Empty;
			} else {
				// ReadInnerXml returns the raw markup between the tags, CDATA markers included,
				// and advances past the end tag.
				string tagContents = xmlReader.ReadInnerXml().Trim();
				// XHTML content is kept as markup, so the other entities stay encoded for later
				// rendering.
				if (isXHtml) {
					tagContents = tagContents.Replace("&apos;", "'");
				} else {					
					// Without any CDATA section, the whole string is entity-resolved in one pass.
					Match cdataMatch = CDATA_REGEX.Match(tagContents);
					if (!cdataMatch.Success) {
						tagContents = MLHelper.ResolveXmlEntities(tagContents);
					} else {
						// Builds the result one piece at a time: resolved text before each CDATA
						// match, then that section's raw content, and finally the resolved text
						// after the last match.
						System.Text.StringBuilder tagContentsBuilder = new System.Text.StringBuilder(tagContents.Length);
						int tagIndex = 0;
						while (cdataMatch.Success) {
							// Nothing is appended when a CDATA section starts right at the current
							// index, for example at the very start or directly after another
							// section.
							if (cdataMatch.Index > tagIndex) {
								string goodXml = tagContents.Substring(tagIndex, cdataMatch.Index - tagIndex);
								tagContentsBuilder.Append(MLHelper.ResolveXmlEntities(goodXml));
							}
							string cdataVal = cdataMatch.ToString();
							// Drops the 9-character "<![CDATA[" opener and the 3-character "]]>"
							// closer. For example "<![CDATA[a&b]]>" yields "a&b", with the entity
							// left unresolved.
							tagContentsBuilder.Append(cdataVal.Substring(9, cdataVal.Length-(9+3)));
							tagIndex = cdataMatch.Index + cdataMatch.Length;
							cdataMatch = cdataMatch.NextMatch();
						}
						// Handles the text after the last CDATA section. For "x <![CDATA[y]]>
						// &amp; z" the result is "x " + "y" + " & z".
						if (tagContents.Length > tagIndex) {
							string goodXml = tagContents.Substring(tagIndex, tagContents.Length-tagIndex);
							tagContentsBuilder.Append(MLHelper.ResolveXmlEntities(goodXml));
						}
						// Trimmed again because the inner text of a CDATA section may carry
						// leading or trailing whitespace that the first Trim did not reach.
						tagContents = tagContentsBuilder.ToString().Trim();
					}
				}
				// Carriage returns are removed in both modes.
				tagContents = FixLineBreaks(tagContents);
				return tagContents;
			}
		}
				
		/// <summary>
		/// Used for every field that may be shown to the user. It passes the extracted text through
		/// MLHelper.RemoveDangerousTags before returning it.
		/// </summary>
		private string ReadTagContentsSafe(XmlTextReader xmlReader, bool isXHtml) {
			return MLHelper.RemoveDangerousTags(ReadTagContents(xmlReader, isXHtml));			
		}

		/// <summary>
		/// Deletes every '\r', so "a\r\nb" becomes "a\nb" and a lone "a\rb" becomes "ab".
		/// </summary>
		private string FixLineBreaks(string str) {
			return str.Replace("\r", "");
		}

		/// <summary>
		/// Reads one item element into a new RssItem, which is marked as new. Fields are filled in
		/// the order their elements appear, and the shared defaultDate is stepped down by one
		/// millisecond per item read.
		/// </summary>
		private RssItem ReadItem(XmlTextReader xmlReader, string xmlBase, ref DateTime defaultDate) {
			// An empty item yields null and does not consume defaultDate, so empty items do not
			// use up a timestamp.
			if (xmlReader.IsEmptyElement) {
				return null;
			}
			xmlBase = UpdateXmlBase(xmlReader, xmlBase);
			
			RssItem item = new RssItem();
			// Marks every freshly parsed item as new. The reader itself never clears this flag.
			item.IsNew = true;

			xmlReader.Read();
			xmlReader.MoveToContent();

			Object localName;
			while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None) {
				int lineNumber = xmlReader.LineNumber;
				int linePosition = xmlReader.LinePosition;
				localName = xmlReader.LocalName;
				Object nameSpace = xmlReader.NamespaceURI;
				
				if (localName == _rssNameTable.InternTitle) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						item.Title = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternLink) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						item.Link = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternGuid) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						// The attribute is read before the content because ReadTagContents moves
						// the reader off the start tag. Any value other than exactly "false",
						// including a missing attribute, counts as a permalink.
						bool isPermaLink = (xmlReader.GetAttribute("isPermaLink") != "false");
						string guid = ReadTagContents(xmlReader, false);
						// Only a permalink guid seen while Link is still empty is copied into
						// Link. A link element appearing later overwrites it, and an earlier one
						// is kept.
						bool shouldSaveGuid = (item.Link.Length == 0 && isPermaLink);
						item.Guid = new RssGuid(guid, isPermaLink);
						if (shouldSaveGuid) {
							item.Link = MLHelper.RemoveDangerousTags(guid);
						}
					}
				} else if (localName == _rssNameTable.InternIdentifier) {
					// A dc:identifier is used only when no guid has been read before it. A guid
					// element appearing after it still replaces it.
					if (nameSpace == _rssNameTable.InternNamespaceDc) {
						if (item.Guid == null) {
							string guid = ReadTagContents(xmlReader, false);
							item.Guid = new RssGuid(guid, false);
							// We are not saving it off as a link because 
							// it could just be some random string which 
							// is not a url or part of a url
						}
					}
				} else if (localName == _rssNameTable.InternDescription) {
					// Richer bodies always overwrite Description: reqv description,
					// content:encoded and xhtml:body. A plain description is used only while
					// Description is still empty, so a richer body wins whichever order the
					// elements appear in.
					if (nameSpace == _rssNameTable.InternNamespaceReqv) {
						item.Description = ReadTagContentsSafe(xmlReader, false);
					} else if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						if (item.Description.Length == 0) {
							item.Description = ReadTagContentsSafe(xmlReader, false);
						}
					}
				} else if (localName == _rssNameTable.InternEncoded) {
					// content:encoded is read in plain mode, so its CDATA or escaped HTML arrives
					// as text markup.
					if (nameSpace == _rssNameTable.InternNamespaceContent) {
						item.Description = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternBody) {
					if (nameSpace == _rssNameTable.InternNamespaceXhtml) {
						item.Description = ReadTagContentsSafe(xmlReader, true);
					}
				} else if (localName == _rssNameTable.InternSubject) {
					// Subjects and categories share one list. A value is added only if the exact
					// same string is not already present.
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceDc
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						string subject = ReadTagContentsSafe(xmlReader, false);
						// The duplicate check is case-sensitive, so "News" and "news" are both
						// kept.
						if (!item.Subject.Contains(subject)) {
							item.Subject.Add(subject);
						}
					}
				} else if (localName == _rssNameTable.InternCategory) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						string category = ReadTagContentsSafe(xmlReader, false);
						if (!item.Subject.Contains(category)) {
							item.Subject.Add(category);
						}
					}
				} else if (localName == _rssNameTable.InternDate) {
					// A date, dcterms:modified or pubDate element each sets PubDate, and the last
					// one that parses wins. A value that does not parse is logged and leaves any
					// earlier date in place.
					if (nameSpace == _rssNameTable.InternEmptyString
						|| nameSpace == _rssNameTable.InternNamespaceDc) {						
						string dateString = ReadTagContents(xmlReader, false);
						try {							
							item.PubDate = ParseDate(dateString);
							item.IsDateFromFeed = true;
						} catch (FormatException) {
							_logger.Error("Unable to parse date '" + dateString + "'");
						}
					}
				} else if (localName == _rssNameTable.InternModified) {
					if (nameSpace == _rssNameTable.InternNamespaceDcTerms) {						
						string dateString = ReadTagContents(xmlReader, false);
						try {							
							item.PubDate = ParseDate(dateString);
							item.IsDateFromFeed = true;
						} catch (FormatException) {
							_logger.Error("Unable to parse date '" + dateString + "'");
						}
					}
				} else if (localName == _rssNameTable.InternPubDate) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceRss09 
						|| nameSpace == _rssNameTable.InternNamespaceRss091 
						|| nameSpace == _rssNameTable.InternNamespaceRss092 
						|| nameSpace == _rssNameTable.InternNamespaceRss093
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {							
						string dateString = ReadTagContents(xmlReader, false);
						try {							
							item.PubDate = ParseDate(dateString);
							item.IsDateFromFeed = true;
						} catch (FormatException) {
							_logger.Error("Unable to parse date '" + dateString + "'");
						}
					}
				} else if (localName == _rssNameTable.InternComments) {
					// slash:comments holds a count, while an unqualified or RSS comments element
					// holds a URL. The namespace decides which field is filled.
					if (nameSpace == _rssNameTable.InternNamespaceSlash) {
						string numCommentsString = ReadTagContents(xmlReader, false);
						try {
							// Int32.Parse fails on "" or text such as "12 comments". The error is
							// logged and NumberOfComments is left as it was.
							item.NumberOfComments = Int32.Parse(numCommentsString);
						} catch (Exception) {
							_logger.Error("Unable to convert slash:comments '" + numCommentsString + "' to an int");
						}
					} else if (nameSpace == _rssNameTable.InternEmptyString 
							|| nameSpace == _rssNameTable.InternNamespaceRss
							|| nameSpace == _rssNameTable.InternNamespaceDc
							|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
							|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						item.CommentsUrl = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternCreator) {
					if (nameSpace == _rssNameTable.InternNamespaceDc) {
						// dc:creator and author both write Author, so the later element wins.
						item.Author = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternAuthor) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						item.Author = ReadTagContentsSafe(xmlReader, false);
					}
				} else if (localName == _rssNameTable.InternSource) {
					if (nameSpace == _rssNameTable.InternEmptyString 
						|| nameSpace == _rssNameTable.InternNamespaceRss
						|| nameSpace == _rssNameTable.InternNamespaceUserlandRss20
						|| nameSpace == _rssNameTable.InternNamespaceRss20) {
						// The url attribute must be read before ReadTagContents leaves the start
						// tag. It is null when the attribute is absent.
						string url = xmlReader.GetAttribute("url");
						string name = ReadTagContents(xmlReader, false);
						item.Source = new RssSource(url, name);
					}
				} else if (localName == _rssNameTable.InternCommentRss) {
					if (nameSpace == _rssNameTable.InternNamespaceWellFormedWeb) {
						// This value is stored without going through RemoveDangerousTags, unlike
						// the other text fields.
						item.CommentRss = ReadTagContents(xmlReader, false);
					}
				}

				if (xmlReader.LineNumber == lineNumber && xmlReader.LinePosition == linePosition) {
					// this node wasn't handled
					xmlReader.Skip();
				}
			}
			
			// Stamps the item with the running timestamp. With three items parsed at time T, they
			// get T, T-1ms and T-2ms, so the first item in the feed sorts as the newest.
			item.ParseDate = defaultDate;
			defaultDate = defaultDate.AddMilliseconds(-1.0);
			
			// Items with no parseable date from the feed use the stamped time as their publication
			// date.
			if (!item.IsDateFromFeed) {
				item.PubDate = item.ParseDate;
			}
			
			localName = xmlReader.LocalName;
			if (localName != _rssNameTable.InternItem) {				
				_logger.Error("Tag name was supposed to be item, but is " + localName + "\n");
			}

			if (xmlReader.NodeType == XmlNodeType.EndElement) {
				xmlReader.Read();
			}
			
			return item;
		}
		
		/// <summary>
		/// Tries three stages in order: a general en-US parse, then each of the exact formats in
		/// DATE_TIME_FORMATS, and finally a rewrite of certain North American zone abbreviations.
		/// If all of them fail, it throws the FormatException from the exact-format stage.
		/// </summary>
		public static DateTime ParseDate(string dateString) {
			try {
				// AllowWhiteSpaces tolerates extra spaces around and inside the value. Unlike
				// ParseExact, Parse accepts many layouts on its own.
				return DateTime.Parse(dateString, US_CULTURE, DateTimeStyles.AllowWhiteSpaces);
			} catch (FormatException) {
				// sometimes dates aren't RFC 822 compliant, so do some workarounds:
				try {
					// ParseExact succeeds if any one of the listed formats matches the whole
					// string.
					return DateTime.ParseExact(dateString, DATE_TIME_FORMATS, US_CULTURE, DateTimeStyles.AllowWhiteSpaces);
				} catch (FormatException e) {
					// couldn't parse it, do some crazier workarounds
					if (dateString.Length > 5) {
						// Takes the last four characters, space included, so the suffix " est"
						// becomes " EST". A string of 5 characters or fewer rethrows without this
						// attempt.
						string zoneString = dateString.Substring(dateString.Length-4).ToUpper();
						double tempHours;
						switch (zoneString) {
							case " EST":
								tempHours = 5;
								break;
							case " CST":
								tempHours = 6;
								break;
							case " MST":
								tempHours = 7;
								break;
							case " PST":
								tempHours = 8;
								break;
							case " EDT":
								tempHours = 4;
								break;
							case " CDT":
								tempHours = 5;
								break;
							case " MDT":
								tempHours = 6;
								break;
							case " PDT":
								tempHours = 7;
								break;
							default:
								throw e;
						}
						// Replaces the abbreviation with " GMT" and parses that string
						// recursively. The recursion cannot loop, since " GMT" is not in the
						// switch and rethrows there.
						string tempDateString = dateString.Substring(0, dateString.Length-4) + " GMT";
						// Shifts the GMT reading by the zone's offset. For "Tue, 10 Jun 2003
						// 04:00:00 EST", 04:00 GMT is parsed and 5 hours are added, which gives
						// the instant 09:00 GMT.
						return ParseDate(tempDateString).AddHours(tempHours);
					}
					throw e;
				}
			}
		}
		
		/// <summary>
		/// One logger for the class, looked up by the declaring type found through reflection.
		/// </summary>
		private static readonly ILog _logger = LogWrapper.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// Lazy matching stops at the first "]]&gt;", so each CDATA section is matched on its own.
		/// Singleline lets the match span newlines.
		/// </summary>
		private static readonly Regex CDATA_REGEX = new Regex(@"<!\[CDATA\[.*?\]\]>", RegexOptions.Singleline | RegexOptions.Compiled);
		
		/// <summary>
		/// The formats are tried in this order by ParseExact. Only the second stage of ParseDate
		/// uses them.
		/// </summary>
		private static readonly string[] DATE_TIME_FORMATS = {
				"r", // RFC 1123 pattern
				"R", // RFC 1123 pattern
				"s", // Sortable
				"u", // Universal sortable
				"U", // Universal full
				"g", // General (short time)
				"G", // General (long time)
				"f", // Full
				"F", // Full
				"yyyy'-'MM'-'dd'T'HH':'mm", // from feedvalidator/iso8601.py
				"yyyy'-'MM'-'dd'T'HH':'mmzz", // from feedvalidator/iso8601.py
				"yyyy'-'MM'-'dd'T'HH':'mmzzzz", // from feedvalidator/iso8601.py
				"yyyy'-'MM'-'dd'T'HH':'mm':'ss", // from feedvalidator/iso8601.py
				"yyyy'-'MM'-'dd'T'HH':'mm':'sszz", // from feedvalidator/iso8601.py
				"yyyy'-'MM'-'dd'T'HH':'mm':'sszzzz", // from feedvalidator/iso8601.py
				"ddd', 'd' 'MMM' 'yyyy' 'H':'mm':'ss' 'zzzz", // for CNN
				"ddd', 'd' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", // for Sun
				"ddd', 'dd' 'MMM' 'yyyy' 'H':'mm':'ss' 'zzzz", // for Sun
				"ddd', 'dd' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", // for Sun
				"d' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", // for Sun
				"dd' 'MMM' 'yyyy' 'HH':'mm':'ss' 'zzzz", // for Sun
				"MMMM' 'd', 'yyyy', 'HH':'mm' 'tt",
				"yyyyMMdd'T'HHmmzz", // for cbn
				"yyyyMMdd'T'HHmmzzzz", // for cbn
				"yyyyMMdd'T'HHmm", //for cbn
		};
		
		// Why do we need US_CULTURE? Because -400 != -0400 as a timezone.
		private static readonly IFormatProvider US_CULTURE = 
			new CultureInfo("en-US");

		/// <summary>
		/// Supplies the XmlNameTable given to every XmlTextReader and the interned strings compared
		/// against. The two must come from the same table for the reference comparisons to succeed.
		/// </summary>
		private RssNameTable _rssNameTable = RssNameTable.getInstance();
		
		/// <summary>
		/// Created at the start of each ReadRss call and filled in by ReadChannel, ReadItem and
		/// ReadImage, so none of those may run before ReadRss has set it.
		/// </summary>
		private RssFeedContents _rssFeedContents;
	}
}
