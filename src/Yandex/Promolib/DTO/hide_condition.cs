namespace Yandex.Promolib.DTO
{
    /// <summary>
    /// Условие скрытия кампании.
    /// </summary>
    public abstract class hide_condition
    {
    }
}
