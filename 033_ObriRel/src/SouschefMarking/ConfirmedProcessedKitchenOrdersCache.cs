using System;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.SouschefMarking
{
    /// <summary>
    /// The button the user chose in the confirm-payment window; the values are explicit, so keep
    /// them stable.
    /// </summary>
    public enum ConfirmPaidKitchenOrderWindowButton
    {
        Pay = 0,
        Remarked = 1
    }

    public interface IConfirmedProcessedKitchenOrdersCache
    {
        /// <summary>
        /// Each entry stores the chosen button with the time the window was last shown, null when
        /// it was never shown.
        /// </summary>
        void AddOrUpdate(ref IKitchenOrder kitchenOrder,
            (ConfirmPaidKitchenOrderWindowButton button, DateTime? lastShowTime) value);

        bool TryGetValue(IKitchenOrder kitchenOrder,
            out (ConfirmPaidKitchenOrderWindowButton button, DateTime? lastShowTime) value);

        void RemoveValue(ref IKitchenOrder kitchenOrder);
    }
}
