// The game's XML element: a name, attributes, child elements and text; parsed by Xml.XMLNodeHandler and written back by ToString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

public class XMLNode
{
	public string ElementName;
	public Dictionary<string, string> Attributes = new Dictionary<string, string>();
	public string Text;

	private readonly List<XMLNode> children = new List<XMLNode>();

	public XMLNode() : this("node") { }

	public XMLNode(string elementName)
	{
		ElementName = elementName;
	}

	#region Attributes
	public string GetAttribute(string name)
	{
		string value;
		return name != null && Attributes.TryGetValue(name, out value) ? value : null;
	}

	public void SetAttribute(string name, string value)
	{
		if (value == null)
			Attributes.Remove(name);
		else
			Attributes[name] = value;
	}

	public void RemoveAttribute(string name)
	{
		Attributes.Remove(name);
	}

	public string GetString(string name, string defaultValue = null)
	{
		return GetAttribute(name) ?? defaultValue;
	}

	public int? GetInteger(string name)
	{
		int value;
		return int.TryParse(GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
	}

	public int GetInteger(string name, int defaultValue)
	{
		return GetInteger(name) ?? defaultValue;
	}

	public double GetDouble(string name, double defaultValue)
	{
		double value;
		return TryParseDouble(GetAttribute(name), out value) ? value : defaultValue;
	}

	public bool GetBoolean(string name, bool defaultValue = false)
	{
		bool value;
		return TryParseBool(GetAttribute(name), out value) ? value : defaultValue;
	}

	// Reads the x, y and z attributes (as written by GameObjectUtil.Vector3ToXml).
	public Vector3 GetVector3()
	{
		return new Vector3((float)GetDouble("x", 0), (float)GetDouble("y", 0), (float)GetDouble("z", 0));
	}

	public bool TryGetAttributeValue<T>(string name, out T value)
	{
		value = default(T);
		string s = GetAttribute(name);
		if (s == null)
			return false;

		object result = null;
		Type type = typeof(T);
		if (type == typeof(string))
			result = s;
		else if (type == typeof(bool))
		{
			bool b;
			if (TryParseBool(s, out b)) result = b;
		}
		else if (type == typeof(DateTime))
		{
			try { result = Utils.ParseServerTime(s, false); }
			catch (FormatException) { }
		}
		else if (type.IsEnum)
		{
			try { result = Enum.Parse(type, s, true); }
			catch (ArgumentException) { }
		}
		else
		{
			double d;
			if (TryParseDouble(s, out d))
			{
				try { result = Convert.ChangeType(d, type, CultureInfo.InvariantCulture); }
				catch (Exception) { }
			}
		}

		if (result == null)
			return false;
		value = (T)result;
		return true;
	}

	public bool TryGetEnumAttributeValue<T>(string name, out T value) where T : struct
	{
		string s = GetAttribute(name);
		if (s != null && Enum.TryParse(s.Trim(), true, out value))
			return true;
		value = default(T);
		return false;
	}

	// Reads the keys written by GameObjectUtil.AnimationCurveToXml.
	public bool TryGetAnimationCurve(out AnimationCurve curve)
	{
		List<XMLNode> keyNodes = GetNodesOfType(GameObjectUtil.CurveKeyNodeName);
		Keyframe[] keys = new Keyframe[keyNodes.Count];
		for (int i = 0; i < keys.Length; i++)
		{
			XMLNode k = keyNodes[i];
			keys[i] = new Keyframe((float)k.GetDouble("t", 0), (float)k.GetDouble("v", 0), (float)k.GetDouble("i", 0), (float)k.GetDouble("o", 0));
		}
		curve = new AnimationCurve(keys);
		return keys.Length > 0;
	}
	#endregion

	#region Child nodes
	public void AddNode(XMLNode node)
	{
		if (node != null)
			children.Add(node);
	}

	public void RemoveNode(XMLNode node)
	{
		if (node != null)
			children.Remove(node);
	}

	public List<XMLNode> GetNodesOfType(string name)
	{
		return children.FindAll(c => c.ElementName == name);
	}

	public XMLNode GetFirstNodeOfType(string name)
	{
		return children.Find(c => c.ElementName == name);
	}

	public void AddTextNode(string name, string text)
	{
		XMLNode node = new XMLNode(name);
		node.Text = text;
		children.Add(node);
	}

	public string GetTextNode(string name)
	{
		XMLNode node = GetFirstNodeOfType(name);
		return node == null ? null : node.Text ?? "";
	}
	#endregion

	public XMLNode Copy()
	{
		XMLNode copy = new XMLNode(ElementName);
		copy.Attributes = new Dictionary<string, string>(Attributes);
		copy.Text = Text;
		foreach (XMLNode child in children)
			copy.children.Add(child.Copy());
		return copy;
	}

	public override string ToString()
	{
		return ToXElement().ToString(SaveOptions.DisableFormatting);
	}

	private XElement ToXElement()
	{
		XElement element = new XElement(ElementName);
		foreach (KeyValuePair<string, string> attribute in Attributes)
			element.SetAttributeValue(attribute.Key, attribute.Value);
		if (!string.IsNullOrEmpty(Text))
			element.Add(Text);
		foreach (XMLNode child in children)
			element.Add(child.ToXElement());
		return element;
	}

	internal static XMLNode FromXElement(XElement element)
	{
		XMLNode node = new XMLNode(element.Name.LocalName);
		foreach (XAttribute attribute in element.Attributes())
			node.Attributes[attribute.Name.LocalName] = attribute.Value;
		foreach (XNode child in element.Nodes())
		{
			XElement childElement = child as XElement;
			XText text = child as XText;
			if (childElement != null)
				node.children.Add(FromXElement(childElement));
			else if (text != null)
				node.Text += text.Value;
		}
		return node;
	}

	private static bool TryParseDouble(string s, out double value)
	{
		return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	private static bool TryParseBool(string s, out bool value)
	{
		value = false;
		if (s == null)
			return false;
		s = s.Trim();
		if (s == "1") { value = true; return true; }
		if (s == "0") return true;
		return bool.TryParse(s, out value);
	}
}
