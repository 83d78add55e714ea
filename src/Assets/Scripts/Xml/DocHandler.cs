using System;
using System.Collections.Generic;
using System.Xml;


namespace Xml
{
	/// <summary>
	/// Hook in there to parse the Xml
	/// </summary>
	public interface DocHandler
	{
		/// <summary>
		/// Receives the tag along with h, which maps attribute names to their values.
		/// </summary>
		void startElement(String tag, Dictionary<String, String> h);
		void endElement(String tag);
		void startDocument();
		void endDocument();
		void text(String str);
	}
}
