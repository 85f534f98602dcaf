using System;

namespace SharpReader.Rssreader
{
	/// <summary>
	/// Exception thrown when a non-Rss and non-Rdf document is passed to 
	/// the RssReader
	/// </summary>
	public class IllegalDocumentTypeException : Exception
	{
		private string _outerTag;

		/// <summary>
		/// outerTag records the unexpected root element name so callers can report what was found.
		/// </summary>
		public IllegalDocumentTypeException(string message, string outerTag, Exception e) : base(message, e)
		{
			_outerTag = outerTag;
		}

		public string OuterTag
		{
			get { return _outerTag; }
		}
	}
}
