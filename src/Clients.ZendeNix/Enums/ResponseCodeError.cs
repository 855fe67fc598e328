namespace Clients.ZendeNix.Enums
{
    /// <summary>
    /// Список кодовы ошибок обработки
    /// </summary>
    public enum ResponseCodeError
    {
        /// <summary>
        /// Ошибок при обработке запроса нет
        /// </summary>
        None = 0,

        /// <summary>
        /// 101 - Операция не найдена!
        /// </summary>
        OperationNotFound = 101,

        /// <summary>
        /// 102 - Операция устарела!
        /// </summary>
        OperationDeprecated = 102,

        /// <summary>
        /// 401 - Неверный ключ
        /// </summary>
        InvalidKey = 401,

        /// <summary>
        /// 402 - Филиал не найден!
        /// </summary>
        BranchNotFound = 402,

        /// <summary>
        /// 403 - Неверные или недостаточные входные параметры!
        /// </summary>
        InvalidRequestParameters = 403,

        /// <summary>
        /// 103 - Операция уже находится в статусе возврат
        /// </summary>
        OperationInReturnStatus = 103,

        /// <summary>
        /// 411 - Pos ключ не найден
        /// </summary>
        NotFoundPos = 411,
        
        /// <summary>
        /// 412 - Лимит создания точек продаж исчерпан
        /// </summary>
        PosCreationLimitExceeded = 412
    }
}
