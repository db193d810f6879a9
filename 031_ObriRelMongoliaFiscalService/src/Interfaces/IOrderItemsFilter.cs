using System.Collections.Generic;
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Models;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    public interface IOrderItemsFilter
    {
        /// <summary>
        /// Separates order items by their tax type, since combination of tax types in one receipt is not allowed in mongolian.
        /// </summary>
        List<OrderItemsGroup> GetVatType(IOrder order);
    }
}
