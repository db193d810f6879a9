/*
 * Defines three payment models, each with a fixed integer value and an uppercase Description
 * string.
 */
using System.ComponentModel;

namespace SymeVo.Sydafen.Enums
{
    /// <summary>
    /// Платёжная модель Sydafen.
    /// </summary>
    public enum SydafenPaymentType
    {
        /// <summary>
        /// AfterPay is 0, so it is the default value of this enum.
        /// </summary>
        [Description("AFTER_PAY")]
        AfterPay = 0,

        [Description("PREPAY")]
        Prepay = 1,

        [Description("NO_PAY")]
        NoPay = 2
    }
}
