using System.Xml.Serialization;

namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Уловиве на наличе установленного приложения
    /// </summary>
    public class package_installed : hide_condition
    {
        /// <summary>
        /// Идентификатор приложения.
        /// </summary>
        [XmlText]
        public string app_id { get; set; }

        /// <summary>
        /// Минимальная версия приложения
        /// </summary>
        /// <example>2.0.1</example>
        [XmlAttribute]
        public string version_min;

        /// <summary>
        /// Максимальная версия приложения
        /// </summary>
        /// <example>1.0.8</example>
        [XmlAttribute]
        public string version_max;
    }
}
