namespace Yandex.Promolib
{
    /// <summary>
    /// Параметры, необходимые для работы промо библиотеки.
    /// </summary>
    public class Configuration
    {
        /// <param name="uuid">
        /// Идентификатор устройства, используемый для выбора рекламных кампаний. Обязательное поле
        /// </param>
        public Configuration(string uuid)
        {
            // The value is stored as given, with no check for null or empty, although the
            // identifier is required for choosing campaigns.
            UUID = uuid;
        }

        /// <summary>
        /// Уникальный идентификатор устройства.
        /// </summary>
        public string UUID { get; set; }
    }
}
