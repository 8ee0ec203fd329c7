// Stand-in for WinRT toasts (Windows.UI.Notifications) and their XML (Windows.Data.Xml.Dom): a toast
// shown is written as a line to "toasts.log" in the phone's data folder.
using System;
using System.IO;
using System.Linq;
using SysXml = System.Xml;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public class XmlNode : IXmlNode
    {
        internal readonly SysXml.XmlNode Node;

        internal XmlNode(SysXml.XmlNode node)
        {
            Node = node;
        }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            Node.AppendChild(((XmlNode)newChild).Node);
            return newChild;
        }
    }

    public sealed class XmlElement : XmlNode
    {
        internal XmlElement(SysXml.XmlElement element)
            : base(element)
        {
        }

        public void SetAttribute(string attributeName, string attributeValue)
        {
            ((SysXml.XmlElement)Node).SetAttribute(attributeName, attributeValue);
        }
    }

    public sealed class XmlDocument
    {
        internal readonly SysXml.XmlDocument Document = new SysXml.XmlDocument();

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(Document.GetElementsByTagName(tagName).Cast<SysXml.XmlElement>().Select(e => (IXmlNode)new XmlElement(e)).ToArray());
        }

        public IXmlNode CreateTextNode(string data)
        {
            return new XmlNode(Document.CreateTextNode(data));
        }

        public IXmlNode SelectSingleNode(string xpath)
        {
            var node = Document.SelectSingleNode(xpath);
            // A node that is not an element, such as a text or attribute node, throws
            // InvalidCastException here. The WinRT method returns such a node.
            return node == null ? null : new XmlElement((SysXml.XmlElement)node);
        }
    }

    public sealed class XmlNodeList
    {
        readonly IXmlNode[] _nodes;

        internal XmlNodeList(IXmlNode[] nodes)
        {
            _nodes = nodes;
        }

        public IXmlNode this[int index] { get { return _nodes[index]; } }
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public enum ToastTemplateType
    {
        ToastText01,
        ToastText02,
        ToastText03,
        ToastText04
    }

    public static class ToastNotificationManager
    {
        /// <summary>A toast with a heading and a body text.</summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var xml = new XmlDocument();
            // Every template type gets two text elements here, with ids 1 and 2. On Windows,
            // ToastText01 has only one text element and ToastText04 has three.
            xml.Document.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"></text><text id=\"2\"></text></binding></visual></toast>");
            return xml;
        }

        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; private set; }
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            var document = notification.Content.Document;
            var texts = document.GetElementsByTagName("text").Cast<System.Xml.XmlElement>().Select(e => e.InnerText);
            var launch = ((System.Xml.XmlElement)document.DocumentElement).GetAttribute("launch");
            var log = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "..", "toasts.log");
            lock (typeof(ToastNotifier))
                File.AppendAllText(log, string.Join(" | ", texts) + (launch.Length > 0 ? " [" + launch + "]" : "") + Environment.NewLine);
        }
    }
}
