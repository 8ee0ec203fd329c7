using Yandex.Promolib.DTO;
using Yandex.Promolib.Models;

namespace Yandex.Promolib
{
    /// <summary>
    /// Конвертер объекта с рекламными данными
    /// </summary>
    public interface IAdsConverter
    {
        /// <summary>
        /// Конвертирует объект с рекламными данными из его представления в объект приложения
        /// </summary>
        /// <param name="ads">Объект с рекламными данными.</param>
        AdsResult Convert(ads ads);
    }
}
