namespace ObriRel.NewPaySBP.DTOs
{
    /// <summary>
    /// Статусы транзакций для сервиса NewPayApi
    /// </summary>
    public enum PaymentStatusTypes
    {
        /// <summary>
        /// Неоплачен
        /// </summary>
        NotPaid,

        /// <summary>
        /// Оплачен
        /// </summary>
        Paid,
    }
}
