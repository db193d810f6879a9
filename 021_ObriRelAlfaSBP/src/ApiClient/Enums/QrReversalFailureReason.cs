namespace ObriRel.AlfaSBP.ApiClient.Enums
{
    /// <summary>
    /// Why a reversal is unavailable; None goes with an available operation.
    /// </summary>
    public enum QrReversalFailureReason
    {
        None,                    // Нет отказа (операция доступна)
        /// <summary>
        /// Only this reason still allows a redundant reversal call.
        /// </summary>
        AlreadyReversed,         // Операция уже отменена (QR5051, payment_released)
        QrNotFound,              // QR-код не найден
        PaymentNotAccepted,      // Оплата не подтверждена
        LimitExceeded,           // Исчерпан лимит возвратов
        TimeoutExceeded,         // Истёк таймаут возможности отмены
        OperationNotSupported,   // Платежный сервис не поддерживает операцию
        Unknown
    }
}
