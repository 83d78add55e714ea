/*
 * Stores avatar colours under short string keys, fills them from a ColorPackage for each
 * customisation type, and converts the whole set to and from an XMLNode. ToXml writes one "c"
 * child per entry with r, g, b, a and key attributes. FromXml rebuilds the dictionary from those
 * children and replaces whatever was there.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorPack
{
    public Dictionary<string, Color> colors;
    
    public ColorPack()
    {
        colors = new Dictionary<string, Color>();
    }

    /// <summary>
    /// Existing keys are overwritten. Skin sets two shades from Color1 and Color2 plus a third key
    /// from Color4, and does not read Color3. Any other type logs a warning and changes nothing.
    /// </summary>
    public void SetColor(CustomizeAvatarLook.CustomizeType c, ColorPackage colors)
    {
        if(c == CustomizeAvatarLook.CustomizeType.hairColor)
        {
            this.colors["hb"] = colors.Color1;
            this.colors["ha"] = colors.Color2;
            this.colors["hh"] = colors.Color3;
        }
        else if(c == CustomizeAvatarLook.CustomizeType.skinColor)
        {
            this.colors["sb"] = colors.Color1;
            this.colors["sh"] = colors.Color2;

            this.colors["lb"] = colors.Color4;
        }
        else if(c == CustomizeAvatarLook.CustomizeType.eyeColor)
        {
            this.colors["eye"] = colors.Color1;
        }
        else
        {
            Debug.LogWarning("CustomizeType " +c+ " not supported");
        }
    }

    /// <summary>
    /// Scales 0–255 channels to 0–1, and every default is 255, so no arguments give opaque white.
    /// For example, 128 gives about 0.502. Values are not clamped here.
    /// </summary>
    public static Color RgbToColor(int r = 255, int g = 255, int b = 255, int a = 255)
    {
        float red = r / 255f;
        float green = g / 255f;
        float blue = b / 255f;
        float alpha = a / 255f;

        Color color = new Color(red, green, blue, alpha);

        return color;
    }

    #region XML

    public XMLNode ToXml()
    {
        XMLNode packageNode = new XMLNode("cp");

        foreach (var key in colors.Keys)
        {
            XMLNode colorNode = ColorToNode(colors[key]);
            colorNode.SetAttribute("key", key);

            packageNode.AddNode(colorNode);
        }

        return packageNode;
    }

    public static XMLNode ColorToNode(Color color)
    {
        XMLNode node = new XMLNode("c");

        node.SetAttribute("r", color.r.ToString());
        node.SetAttribute("g", color.g.ToString());
        node.SetAttribute("b", color.b.ToString());
        node.SetAttribute("a", color.a.ToString());

        return node;
    }

    public void FromXml(XMLNode packageNode)
    {
        colors = new Dictionary<string, Color>();

        foreach (XMLNode colorNode in packageNode.GetNodesOfType("c"))
        {
            // Dictionary.Add throws ArgumentException if two children share a key.
            colors.Add(colorNode.GetString("key"), NodeToColor(colorNode));
        }
    }

    /// <summary>
    /// Missing attributes read as 0, so a node without "a" gives a fully transparent colour.
    /// </summary>
    public static Color NodeToColor(XMLNode node)
    {
        Color rv = new Color();
        rv.r = ((float)node.GetDouble("r", 0));
        rv.g = ((float)node.GetDouble("g", 0));
        rv.a = ((float)node.GetDouble("a", 0));
        rv.b = ((float)node.GetDouble("b", 0));
        

        return rv;
    }

    /// <summary>
    /// A null node gives an empty pack rather than null.
    /// </summary>
    public static ColorPack CreateFromNode(XMLNode node)
    {
        ColorPack rv = new ColorPack();

        if (node != null)
        {
            rv.FromXml(node);
        }

        return rv;
    }
    #endregion
}
