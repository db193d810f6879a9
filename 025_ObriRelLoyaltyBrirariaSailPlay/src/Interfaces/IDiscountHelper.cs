using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Loyalty.Briraria.SailPlay.Interfaces
{
    /// <summary>
    /// Turns a calculation response into discounts on the order's items.
    /// </summary>
    public interface IDiscountHelper
    {
        /// <summary>
        /// Применяет скидки SailPlay к позициям в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="calculateResponse">Ответ от SailPlay</param>
        Discount ApplyDiscountForOrderItems(IOrder order, CalculateLightResponse calculateResponse);
    }
}
