namespace Yandex.Promolib
{
    /// <summary>
    /// Действия с рекламной кампанией, совершённые пользователем.
    /// </summary>
    public enum UserAction
    {
        /// <summary>
        /// Default value; a status with None, like an unset one, does not stop the campaign from
        /// being shown.
        /// </summary>
        None,
        /// <summary>
        /// Закрытие баннера.
        /// </summary>
        Close,
        /// <summary>
        /// Переход к рекламируемому приложению.
        /// </summary>
        Click
    }
}
