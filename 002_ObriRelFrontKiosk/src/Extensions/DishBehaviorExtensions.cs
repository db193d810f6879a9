/*
 * Classifies dishes by their behavior flags and supplies the flag sets used to mark gift, weight
 * and delivery dishes. A list of flags is first ORed into one value and then tested for the
 * required bits, so the order of the list and any duplicates in it make no difference.
 */
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.Enums;

namespace ObriRel.Front.Kiosk.Extensions
{
    public static class DishBehaviorExtensions
    {
        /// <summary>
        /// An empty sequence yields None, so both public checks return false for it.
        /// </summary>
        private static DishBehaviorFlag Combine(this IEnumerable<DishBehaviorFlag> flags) =>
            flags.Aggregate(DishBehaviorFlag.None, (acc, f) => acc | f);

        /// <summary>
        /// The combined value goes to the private enum overload, which needs all three gift bits:
        /// the list from GetGiftDishFlags passes, while the same list without Gift fails.
        /// </summary>
        public static bool IsGiftDish(this IEnumerable<DishBehaviorFlag> flags)
        {
            return IsGiftDish(Combine(flags));
        }

        public static bool IsWeightDish(this IEnumerable<DishBehaviorFlag> flags)
        {
            return IsWeightDish(Combine(flags));
        }

        /// <summary>
        /// A new list is built on each call, so changes a caller makes to it stay out of later
        /// results.
        /// </summary>
        public static List<DishBehaviorFlag> GetGiftDishFlags()
        {
            return new List<DishBehaviorFlag>
            {
                DishBehaviorFlag.CannotBeModifiedAfterPrintedInPolygraphyOnly,
                DishBehaviorFlag.AvailableInKiosksOnly,
                DishBehaviorFlag.Gift
            };
        }

        public static List<DishBehaviorFlag> GetWeightDishBehaviorFlags()
        {
            return new List<DishBehaviorFlag>
            {
                DishBehaviorFlag.CannotBeModifiedAfterPrintedInPolygraphyOnly
            };
        }

        public static List<DishBehaviorFlag> GetDefaultDeliveryDishBehaviorFlags()
        {
            return new List<DishBehaviorFlag>
            {
                DishBehaviorFlag.NotAvailableInStopList,
                DishBehaviorFlag.NotInSalesReport
            };
        }

        private static bool IsGiftDish(this DishBehaviorFlag flags)
        {
            return
                flags.HasFlag(DishBehaviorFlag.CannotBeModifiedAfterPrintedInPolygraphyOnly) &&
                flags.HasFlag(DishBehaviorFlag.AvailableInKiosksOnly) &&
                flags.HasFlag(DishBehaviorFlag.Gift);
        }

        /// <summary>
        /// Only the print-restriction bit is tested, so any dish that passes IsGiftDish also passes
        /// this check.
        /// </summary>
        private static bool IsWeightDish(this DishBehaviorFlag flags)
        {
            return
                flags.HasFlag(DishBehaviorFlag.CannotBeModifiedAfterPrintedInPolygraphyOnly);
        }
    }
}
