using System.ComponentModel;

namespace SymeVo.Taldero.Models.Enums
{
    /// <summary>
    /// тип платежа
    /// </summary>
    public enum FxPaymentType
    {
        /// <summary>
        /// Оплата после
        /// </summary>
        [Description("AFTER_PAY")]AfterPay,
        /// <summary>
        /// Предоплата
        /// </summary>
        [Description("PREPAY")]Prepay,
        /// <summary>
        /// Не оплачен
        /// </summary>
        [Description("NO_PAY")]NoPay
    }
    
    /// <summary>
    /// Статус оплаты
    /// </summary>
    public enum FxPaymentStatus
    {
        /// <summary>
        /// Оплачен клиентом
        /// </summary>
        [Description("PAID_BY_CLIENT")]PaidByClient,
        /// <summary>
        /// Оплачен администратором
        /// </summary>
        [Description("PAID_BY_ADMIN")]PaidByAdmin,
        /// <summary>
        /// Не оплачен
        /// </summary>
        [Description("NOT_PAID")]NotPaid
    }
    
    /// <summary>
    /// Статус заказа
    /// </summary>
    public enum FxOrderStatus
    {
        /// <summary>
        /// Заказ создан
        /// </summary>
        [Description("CREATED")]Created,
        /// <summary>
        /// Заказ принят
        /// </summary>
        [Description("ACCEPTED")]Accepted,
        /// <summary>
        /// Заказ завершен
        /// </summary>
        [Description("FINISHED")]Finished,
        /// <summary>
        /// Заказ отменен
        /// </summary>
        [Description("CANCELED")]Canceled
    }
}
