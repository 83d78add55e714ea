// The game's XML parser: turns an XML string into its root XMLNode (null when the string is empty or not XML).
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace Xml
{
	public static class XMLNodeHandler
	{
		public static XMLNode convert(this string xml)
		{
			if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(xml.Trim()))
				return null;

			try
			{
				return XMLNode.FromXElement(XDocument.Parse(xml).Root);
			}
			catch (XmlException e)
			{
				Debug.LogWarning("[XMLNodeHandler] Could not parse xml: " + e.Message);
				return null;
			}
		}
	}
}
