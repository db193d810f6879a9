using System.ComponentModel;

namespace SymeVo.Sydafen.Models.Enums
{
    /// <summary>
    /// The Description values are the wire strings used for each member. Renaming a member is safe,
    /// but changing its Description alters what is sent or parsed.
    /// </summary>
    public enum SydafenPaymentType
    {
        /// <summary>
        /// Оплата после доставки.
        /// </summary>
        [Description("AFTER_PAY")]
        AfterPay,

        /// <summary>
        /// Предварительная оплата.
        /// </summary>
        [Description("PREPAY")]
        Prepay,

        /// <summary>
        /// Без оплаты.
        /// </summary>
        [Description("NO_PAY")]
        NoPay
    }
}
