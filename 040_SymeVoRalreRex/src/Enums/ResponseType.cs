namespace SymeVo.RalreRex.Enums
{
    /// <summary>
    /// Тип ответа от back-а
    /// </summary>
    internal enum ResponseType
    {
        /// <summary>
        /// Неизвестное состояние
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// Успешная обработка
        /// </summary>
        SUCCESS,
        /// <summary>
        /// Ошибка
        /// </summary>
        ERROR
    }
}
