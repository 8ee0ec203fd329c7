using System.Globalization;

namespace Yandex.Globalization
{
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// The specific culture name of a culture: a neutral one gives its default region, "ru" gives "ru-RU".
        /// </summary>
        public static string GetSpecificName(this CultureInfo culture)
        {
            return culture.IsNeutralCulture ? CultureInfo.CreateSpecificCulture(culture.Name).Name : culture.Name;
        }
    }
}
