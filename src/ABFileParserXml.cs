using System.Xml;

public static partial class ABFileParser
{
    /// <summary>
    /// Reads a decrypted A/B test file (XML): each element under the root becomes an ABObject.
    /// Throws on text that is not XML; ParseABTestFile turns that into null.
    /// </summary>
    public static ABTesting.ABObject[] ParseUnencryptedABTestFile(string file)
    {
        XmlDocument document = new XmlDocument();
        document.LoadXml(file);

        System.Collections.Generic.List<ABTesting.ABObject> objects = new System.Collections.Generic.List<ABTesting.ABObject>();
        foreach (XmlNode node in document.DocumentElement.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            ABTesting.ABObject abObject = new ABTesting.ABObject();
            abObject.Name = node.Name;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                abObject.Attributes[attribute.Name] = attribute.Value;
            }
            objects.Add(abObject);
        }

        return objects.ToArray();
    }
}
