public class PropDefn
{
    public string key;
    public XMLNode detailsNode;

    /// <summary>
    /// Converts the PropDefn to XML representation.
    /// </summary>
    /// <returns>The XML node.</returns>
    public XMLNode ToXML()
    {
        XMLNode propDefNode = new XMLNode("prop");
        propDefNode.SetAttribute("key", key);
        // detailsNode is nested under a "prop" element that carries the key.
        propDefNode.AddNode(detailsNode);

        return propDefNode;
    }
}
