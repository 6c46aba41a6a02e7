/*
 * XML element node: attaches attribute nodes, looks up a namespace's prefix, and reports whether
 * it is empty.
 */
namespace Newtonsoft.Json.Converters
{
    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);

        string GetPrefixOfNamespace(string namespaceUri);

        bool IsEmpty { get; }
    }
}
