/*
 * Converts between order items and the loyalty cart in both directions. Going out, the order's
 * non-deleted items become cart lines. Coming back, a calculation response becomes either per-item
 * discounts or a repriced cart string. Only product items and compound items take part, and for a
 * compound its primary component's id, product and sum stand for the whole item. The id sent as
 * externalId is the key that links response positions back to order items.
 */
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObriRel.Loyalty.Briraria.SailPlay.Statics
{
    internal static class ProductHelper
    {
        /// <summary>
        /// Сопоставляет скидочные позиции с оригинальными айди из ордера
        /// </summary>
        /// <param name="order"></param>
        /// <param name="positions"></param>
        /// <returns></returns>
        public static Dictionary<Guid, decimal> GetDiscountPositions(IOrder order, List<Position> positions)
        {
            // Keys are product ids or compound primary-component ids, and values are price minus
            // new price for each matched position.
            var discounstSumByItemId = new Dictionary<Guid, decimal>();

            // Deleted items are skipped, so their positions stay in the list unmatched.
            var itemsNotDeleted = order.Items.Where(i => !i.Deleted).ToList();

            Position foundedPosition = null;

            foreach (var item in itemsNotDeleted)
            {
                decimal originPrice;
                decimal oldPrice;
                decimal discountFromPosition;

                if (item is IOrderProductItem product)
                {
                    foundedPosition = positions.FirstOrDefault(i => i.ExternalId.Equals(product.Id));

                    // Items the response does not mention get no entry rather than a zero
                    // discount.
                    if (foundedPosition == null)
                        continue;

                    // Prices are read with either decimal separator, whatever the terminal's
                    // culture. Example: Price "250.00" and NewPrice "200.00" give a discount of 50.
                    originPrice = decimal.Parse(foundedPosition.Price.Replace(",", "."), CultureInfo.InvariantCulture);
                    oldPrice = decimal.Parse(foundedPosition.NewPrice.Replace(",", "."), CultureInfo.InvariantCulture);
                    discountFromPosition = originPrice - oldPrice;

                    discounstSumByItemId.Add(product.Id, discountFromPosition);

                    // Removing the matched position changes the caller's list, so each position is
                    // consumed once and only unmatched positions remain after the call.
                    positions.Remove(foundedPosition);
                }
                else if (item is IOrderCompoundItem compound)
                {
                    // A compound is matched by its primary component id, the same id
                    // GetProductsAsCartItems sends for it.
                    foundedPosition = positions.FirstOrDefault(i => i.ExternalId.Equals(compound.PrimaryComponent.Id));

                    if (foundedPosition != null)
                    {
                        originPrice = decimal.Parse(foundedPosition.Price.Replace(",", "."), CultureInfo.InvariantCulture);
                        oldPrice = decimal.Parse(foundedPosition.NewPrice.Replace(",", "."), CultureInfo.InvariantCulture);
                        discountFromPosition = originPrice - oldPrice;

                        discounstSumByItemId.Add(compound.PrimaryComponent.Id, discountFromPosition);

                        positions.Remove(foundedPosition);
                    }
                }
            }

            return discounstSumByItemId;
        }

        /// <summary>
        /// Перебирает главные айтемы (продукт или компаунд) и рассчитывает их финальную стоимость
        /// Добавляет к товарам модификаторы с положительной ценой
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string GetProductsAsCartItems(IOrder order)
        {
            var cartItems = new Dictionary<string, Item>();

            // Items that are neither products nor compounds are skipped without using up an index,
            // so keys stay consecutive.
            var items = order.Items.Where(i => !i.Deleted).ToList();

            int index = 1;

            // Reassigned for every item, so no sum carries over from one item to the next.
            decimal modSum = 0;
            decimal allSum = 0;
            foreach (var item in items)
            {
                if (item is IOrderProductItem product)
                {
                    var productWithoutModsSum = product.ResultSum;
                    // Only non-deleted modifiers with positive Cost are added, and a null modifier
                    // list gives 0. Example: ResultSum 300 with modifiers of ResultSum 50 and 20
                    // and a free one with Cost 0 gives Price "370.00".
                    var modifiersPriceSum = product.AssignedModifiers?.Where(m => !m.Deleted && m.Cost > 0).Select(m => m.ResultSum).Sum();
                    modSum = modifiersPriceSum ?? 0M;

                    allSum = productWithoutModsSum + modSum;

                    // Keys run "1", "2" and so on in order; "0.00" with the "en" culture always
                    // gives two decimals and a dot, so Amount 2 becomes "2.00".
                    cartItems.Add(index.ToString(), new Item
                    {
                        ExternalId = product.Id,
                        Sku = product.Product.Number.ToString(),
                        Price = allSum.ToString("0.00", CultureInfo.GetCultureInfo("en")),
                        Quantity = product.Amount.ToString("0.00", CultureInfo.GetCultureInfo("en")),
                        Name = product.Product.Name
                    });


                    index++;
                }
                else if (item is IOrderCompoundItem compound)
                {
                    var productWithoutModsSum = compound.PrimaryComponent.ResultSum;
                    var modifiersPriceSum = compound.CommonModifiers?.Where(m => !m.Deleted && m.Cost > 0).Select(m => m.ResultSum).Sum();
                    modSum = modifiersPriceSum ?? 0M;

                    allSum = productWithoutModsSum + modSum;

                    cartItems.Add(index.ToString(), new Item
                    {
                        ExternalId = compound.PrimaryComponent.Id,
                        Sku = compound.PrimaryComponent.Product.Number.ToString(),
                        Price = allSum.ToString("0.00", CultureInfo.GetCultureInfo("en")),
                        Quantity = compound.Amount.ToString("0.00", CultureInfo.GetCultureInfo("en")),
                        Name = compound.PrimaryComponent.Product.Name
                    });

                    index++;
                }
            }

            return JsonConvert.SerializeObject(cartItems);
        }

        /// <summary>
        /// Rebuilds the cart from a calculation response, keyed by each position's Num and carrying
        /// NewPrice, with commas turned into dots; the result has the JSON shape expected by the
        /// cartItemsJson constructor of CalculateLightRequest.
        /// </summary>
        internal static string GetCartItemsFromCalculateResponse(CalculateLightResponse calculateLightResponse)
        {
            var cartItems = new Dictionary<string, Item>();
            foreach (var position in calculateLightResponse.Cart.Positions)
            {
                cartItems.Add(position.Num.ToString(), new Item
                {
                    ExternalId = position.ExternalId,
                    Sku = position.Product.Sku,
                    Price = position.Price.Replace(",", "."),
                    NewPrice = position.NewPrice.Replace(",", "."),
                    Quantity = position.Quantity.Replace(",", "."),
                    Name = position.Product.Name
                });
            }
            return JsonConvert.SerializeObject(cartItems);
        }

        /// <summary>
        /// Returns null when there is no applied discount or it has no entry for itemId, so a
        /// missing discount can be told apart from a zero one.
        /// </summary>
        private static decimal? DiscountSumByOrderItemId(Guid itemId, IAppliedDiscountItem appliedDiscountItem)
        {
            if (appliedDiscountItem != null &&
                appliedDiscountItem.DiscountSumByOrderItemId.TryGetValue(itemId, out var discount))
                return discount;

            return null;
        }
    }
}
