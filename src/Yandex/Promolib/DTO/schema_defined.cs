using System.Xml.Serialization;

namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Условие наличия установленной схемы приложения.
    /// </summary>
    public class schema_defined : hide_condition
    {
        /// <summary>
        /// Схема приложения.
        /// </summary>
        [XmlText]
        public string schema { get; set; }
    }
}
