/*
 * Maps the prop element of a WebDAV multistatus reply onto properties that XmlSerializer fills.
 * Standard DAV fields stay strings, while the meta namespace adds sharing, file id, read-only,
 * public link, time, quota and nested photostream and default-folder data. One class serves the
 * list, space and settings replies, so any element a reply omits keeps its default: null, false or
 * zero.
 */
using System.Xml.Serialization;

namespace WebDav
{
    public class Prop
    {

        /// <summary>
        /// IsNullable lets an element marked xsi:nil read back as null instead of an empty string.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string creationdate { get; set; }

        [XmlElement(IsNullable = true)]
        public string getcontentlength { get; set; }

        [XmlElement(IsNullable = true)]
        public string getcontenttype { get; set; }

        [XmlElement(IsNullable = true)]
        public string getetag { get; set; }

        [XmlElement(IsNullable = true)]
        public string displayname { get; set; }

        /// <summary>
        /// Bool elements must carry xsd boolean text such as true or false, or deserialization
        /// throws.
        /// </summary>
        [XmlElement(Namespace = "urn:yandex:disk:meta")]
        public bool shared { get; set; }

        [XmlElement(Namespace = "urn:yandex:disk:meta")]
        public string mpfs_file_id { get; set; }

        [XmlElement(Namespace = "urn:yandex:disk:meta")]
        public bool @readonly { get; set; }

        [XmlElement(Namespace = "urn:yandex:disk:meta")]
        public string public_url { get; set; }

        [XmlElement(Namespace = "urn:yandex:disk:meta")]
        public double etime { get; set; }

        //SPACE

        [XmlElement(Namespace = "urn:yandex:disk:meta", ElementName = "quota-limit-bytes")]
        public long quotaLimit { get; set; }

        /// <summary>
        /// Available and used quota sit in the default namespace, while the limit uses the meta
        /// namespace, matching how the space queries ask for them.
        /// </summary>
        [XmlElement(ElementName = "quota-available-bytes")]
        public long quotaAvailable { get; set; }

        [XmlElement(ElementName = "quota-used-bytes")]
        public long quotaUsed { get; set; }

        [XmlElement(Namespace = "urn:yandex:disk:meta", ElementName = "photostream")]
        public Photostream photostream { get; set; }

        /// <summary>
        /// Only filled when the spacefull query requests default-folders.
        /// </summary>
        [XmlElement(Namespace = "urn:yandex:disk:meta", ElementName = "default-folders")]
        public defFolders defaultFolders { get; set; }
    }
}
