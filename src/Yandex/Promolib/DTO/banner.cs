using System.Xml.Serialization;

namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Баннер.
    /// </summary>
    public class banner
    {
        /// <summary>
        /// Тип баннера: может иметь значения "image", "text".
        /// </summary>
        /// <example>text</example>
        [XmlAttribute]
        public string type { get; set; }

        /// <summary>
        /// Значения параметра: Таймаут показа баннера в секундах.
        /// </summary>
        /// <example>123</example>
        [XmlAttribute]
        public int timeout { get; set; }

        /// <summary>
        /// Путь к ресурсу, куда ведёт баннер при переходе. 
        /// </summary>
        public string href { get; set; }

        /// <summary>
        /// Путь к иконке приложения, которая будет отображаться на баннере.
        /// </summary>
        public string icon { get; set; }

        /// <summary>
        /// Заголовок баннера.
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// Текст баннера.
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// Относительный путь к картинке.
        /// </summary>
        /// <example>/path-to-image/image.png</example>
        public string image { get; set; }
    }
}
