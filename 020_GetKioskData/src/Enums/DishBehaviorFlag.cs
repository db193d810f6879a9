using System;

namespace Get.KioskData.Enums
{
    /// <summary>
    /// Признаки поведения позиции корзины киоска
    /// </summary>
    [Flags]
    public enum DishBehaviorFlag
    {
        None = 0,
        CannotBeModifiedAfterPrintedInPolygraphyOnly = 1,
        AvailableInKiosksOnly = 2,
        Gift = 4,
        NotAvailableInStopList = 8,
        NotInSalesReport = 16,
        UserData = 32
    }
}
