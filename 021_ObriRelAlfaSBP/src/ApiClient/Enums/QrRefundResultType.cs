namespace ObriRel.AlfaSBP.ApiClient.Enums
{
    /// <summary>
    /// Outcome categories of a refund; only Success means money was returned.
    /// </summary>
    public enum QrRefundResultType
    {
        Success,                // Успех
        Rejected,               // Отказ
        InsufficientBalance,    // Недостаточно средств
        NotAllowed,             // Не разрешено
        Timeout,                // Таймаут
        AttemptsLimitExceeded,  // Превышено число попыток.
        Error                   // Прочая ошибка
    }
}
