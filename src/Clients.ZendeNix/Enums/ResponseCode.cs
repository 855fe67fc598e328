namespace Clients.ZendeNix.Enums
{
    /// <summary>
    /// Код ответа
    /// </summary>
    public enum ResponseCode
    {
        /// <summary>
        /// Ошибка обработки
        /// </summary>
        Error = 0,

        /// <summary>
        /// Обработан успешно
        /// </summary>
        Ok = 1
    }
}
