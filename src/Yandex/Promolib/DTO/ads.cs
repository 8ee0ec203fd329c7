using System.Xml.Serialization;

namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Результат получения данных о кампании и клиентской логикой хоста.
    /// </summary>
    public class ads
    {
        /// <summary>
        /// Кампании.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("campaign")]
        public campaign[] campaigns { get; set; }

        /// <summary>
        /// Хосты.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("host")]
        public host[] hosts { get; set; }
    }
}
