/*
 * Parses XML text with XmlDocument and copies it into a SecurityElement tree. Element names,
 * attributes and child elements carry over. Each element's text and CDATA children are joined into
 * one Text. Comments, processing instructions and whitespace-only nodes are dropped.
 */
using System.Security;
using System.Xml;

public class XMLParser
{
    /// <summary>
    /// 解析XML文本，返回根节点
    /// </summary>
    public static SecurityElement LoadXML(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return ToElement(doc.DocumentElement);
    }

    private static SecurityElement ToElement(XmlElement node)
    {
        SecurityElement element = new SecurityElement(node.Name);
        foreach (XmlAttribute attr in node.Attributes)
        {
            // SecurityElement rejects raw characters such as & and < in attribute values, so each
            // value is escaped before it is added.
            element.AddAttribute(attr.Name, SecurityElement.Escape(attr.Value));
        }
        string text = string.Empty;
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child is XmlElement)
            {
                element.AddChild(ToElement((XmlElement)child));
            }
            else if (child is XmlText || child is XmlCDataSection)
            {
                text += child.Value;
            }
        }
        // SecurityElement 保存转义后的文本，Text 取出时还原
        element.Text = SecurityElement.Escape(text);
        return element;
    }
}
