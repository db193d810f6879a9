using System.ComponentModel;

namespace SymeVo.Sydafen.Enums;

/// <summary>
/// Статусы оплаты заказа Sydafen
/// </summary>
public enum SydafenPaymentStatus
{
    /// <summary>
    /// The Description text is the wire value of the payment status, so changing it breaks the
    /// mapping.
    /// </summary>
    [Description("PAID_BY_CLIENT")]
    PaidByClient,

    [Description("PAID_BY_ADMIN")]
    PaidByAdmin,

    [Description("NOT_PAID")]
    NotPaid,
}
