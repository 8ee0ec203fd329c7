/*
 * Deserialization entry point: the DAV: multistatus root, with each response element becoming one
 * list entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WebDav
{
    [XmlRoot("multistatus", Namespace = "DAV:")]
    public class Root
    {
        [XmlElement("response")]
        public List<Response> Responses { get; set; }
    }
}
