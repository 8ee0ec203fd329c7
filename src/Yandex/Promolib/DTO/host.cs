using System.Xml.Serialization;

namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Хост.
    /// </summary>
    public class host
    {
        /// <summary>
        /// Тип хоста. Возможные типы: "baner", "action-report".
        /// </summary>
        /// <example>banner</example>
        [XmlAttribute]
        public string type { get; set; }

        /// <summary>
        /// URI баннера. Представлен в виде URI.
        /// </summary>
        [XmlText]
        public string uri { get; set; }
    }
}
