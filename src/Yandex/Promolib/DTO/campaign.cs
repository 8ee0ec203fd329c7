using System.Xml.Serialization;

namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Кампания.
    /// </summary>
    public class campaign
    {
        /// <summary>
        /// Идентификатор кампании.
        /// </summary>
        [XmlAttribute]
        public string id { get; set; }

        /// <summary>
        /// Приоритет кампании, от 1 до 10. Чем выше значение приоритета, тем раньше кампания будет показана.
        /// </summary>
        /// <example>1</example>
        [XmlElement]
        public int? priority { get; set; }

        /// <summary>
        /// Максимальное число просмотров кампании на устройстве.
        /// </summary>
        /// <example>2</example>
        [XmlElement]
        public int? max_exposures { get; set; }

        /// <summary>
        /// Условия скрытия кампании.
        /// </summary>
        [XmlArrayItem(type: typeof(schema_defined))]
        [XmlArrayItem(type: typeof(package_installed))]
        public hide_condition[] hide_conditions { get; set; }
    }
}
