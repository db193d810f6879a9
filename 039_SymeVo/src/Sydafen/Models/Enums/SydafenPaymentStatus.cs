using System.ComponentModel;

namespace SymeVo.Sydafen.Models.Enums
{
    /// <summary>
    /// Способы оплаты заказа.
    /// </summary>
    public enum SydafenPaymentStatus
    {
        /// <summary>
        /// Оплачен клиентом.
        /// </summary>
        [Description("PAID_BY_CLIENT")]
        PaidByClient,

        /// <summary>
        /// Оплачен администратором.
        /// </summary>
        [Description("PAID_BY_ADMIN")]
        PaidByAdmin,

        /// <summary>
        /// Не оплачен.
        /// </summary>
        [Description("NOT_PAID")]
        NotPaid
    }
}
