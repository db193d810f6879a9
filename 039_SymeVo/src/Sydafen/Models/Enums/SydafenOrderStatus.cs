using System.ComponentModel;

namespace SymeVo.Sydafen.Models.Enums
{
    /// <summary>
    /// Статус доставки заказа.
    /// </summary>
    public enum SydafenOrderStatus
    {
        /// <summary>
        /// Создан.
        /// </summary>
        [Description("CREATED")]
        Created,

        /// <summary>
        /// Подтвержден.
        /// </summary>
        [Description("ACCEPTED")]
        Accepted,

        /// <summary>
        /// Завершен.
        /// </summary>
        [Description("FINISHED")]
        Finished,

        /// <summary>
        /// Отменен.
        /// </summary>
        [Description("CANCELED")]
        Canceled
    }
}
