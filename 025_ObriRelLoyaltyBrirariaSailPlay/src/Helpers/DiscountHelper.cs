/*
 * Turns a loyalty calculation response into a discount on the open order.
 * ProductHelper.GetDiscountPositions maps the response cart positions to per-item discount
 * amounts, and these are summed and written to the order through the front API. When a discount of
 * the plugin's type is already on the order, only the per-item split is changed. Otherwise a
 * flexible sum discount is added first and then split. The returned Discount mirrors what was
 * applied, or is null when there is nothing to discount.
 */
using System.Collections.Generic;
using System.Linq;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Statics;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;

namespace ObriRel.Loyalty.Briraria.SailPlay.Helpers
{
    /// <summary>
    /// Обработчик скидок
    /// </summary>
    internal class DiscountHelper : IDiscountHelper
    {
        public Discount? ApplyDiscountForOrderItems(IOrder order, CalculateLightResponse calculateResponse)
        {
            var cartPositions = new List<Position>(calculateResponse.Cart.Positions);

            // Keys are order item ids paired with their discount amount; the same dictionary is
            // returned as DiscountSumByOrderItemId, so it keeps every entry the helper produced,
            // zero ones included.
            var discountedDishByPositionIds = new Dictionary<System.Guid, decimal>(ProductHelper.GetDiscountPositions(order, cartPositions));

            var totalDiscount = discountedDishByPositionIds.Select(p => p.Value).Sum();

            // A zero or negative total, for example from an empty cart, makes no API calls and
            // returns null.
            if (totalDiscount <= 0)
            {
                return null;
            }

            // Only items with a positive amount go to the selective discount; for {A: 50, B: 0}
            // just A is sent.
            var discountedOrderItems = discountedDishByPositionIds.Where(p => p.Value > 0)
                .Select(p => (p.Key, p.Value))
                .ToList();

            // Finds an existing discount of the plugin's type, so that recalculating does not add
            // a second flexible sum discount.
            var hasAlreadyAppliedDiscount = order.AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id.Equals(SailPlayLoyaltyPlugin.DiscountType.Id)) != null;

            if (!hasAlreadyAppliedDiscount)
            {
                // Each call reads the order again by id rather than using the passed instance.
                PluginContext.Operations.AddFlexibleSumDiscount(totalDiscount, SailPlayLoyaltyPlugin.DiscountType, PluginContext.Operations.GetOrderById(order.Id), PluginContext.Operations.GetDefaultCredentials());
                PluginContext.Operations.ChangeSelectiveDiscount(discountedOrderItems, PluginContext.Operations.GetOrderById(order.Id), SailPlayLoyaltyPlugin.DiscountType, PluginContext.Operations.GetDefaultCredentials());
            }
            else
            {
                PluginContext.Operations.ChangeSelectiveDiscount(discountedOrderItems, PluginContext.Operations.GetOrderById(order.Id), SailPlayLoyaltyPlugin.DiscountType, PluginContext.Operations.GetDefaultCredentials());
            }

            return new Discount()
            {
                DiscountTypeId = SailPlayLoyaltyPlugin.DiscountType.Id,
                DiscountTypeName = SailPlayLoyaltyPlugin.DiscountType.Name,
                DiscountSum = totalDiscount,
                DiscountSumByOrderItemId = discountedDishByPositionIds,
            };
        }
    }
}
