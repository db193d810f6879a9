/*
 * Builds the order-creation request for the external bar service from a front-end order. The
 * public entry point fills the header fields from configuration and from the order. It then
 * appends line items in a fixed sequence: free-standing modifiers, then products each followed by
 * their modifiers, then compound items each followed by their component and shared modifiers.
 * Three private helpers each map one item kind to flat Product entries, and the product and
 * compound helpers reuse the modifier helper for nested modifiers. Deleted items are skipped at
 * every level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.Plugin.Talbetia.ApiClient.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Plugin.Talbetia
{
    public static class Converter
    {
        public static IikoBarCreateOrderReq ConvertOrderToIikoBarCreateOrderReq(IOrder order)
        {
            // TransactionId is the current local time as milliseconds since DateTime.MinValue,
            // rounded to zero decimals. It therefore grows with time and never carries a
            // fractional part.
            var createOrderReq = new IikoBarCreateOrderReq
            {
                ClubId = Properties.Config.Default.club_id,
                CounterpartyId = Properties.Config.Default.counterparty_id,
                Source = Consts.IikoBar,
                TransactionId = Math.Round((DateTime.Now - DateTime.MinValue).TotalMilliseconds, 0),
                OrderExternalNumber = order.Id.ToString(),
                TotalSum = order.ResultSum,
                OrderNumber = order.Number.ToString(),
                OrderList = new List<Product>()
            };

            // Only top-level modifier items with a positive ResultSum are sent, so zero-priced
            // ones are dropped here. They are dropped the same way for product modifiers.
            createOrderReq.OrderList.AddRange(IikoModifierToItem(
                order.Items.OfType<IOrderModifierItem>().Where(i => !i.Deleted && i.ResultSum > 0).ToList()));

            createOrderReq.OrderList.AddRange(IikoProductToItem(
                order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).ToList()));

            // Compound items are appended last, after all plain products and their modifiers.
            createOrderReq.OrderList.AddRange(IikoCompoundProductToItem(
                order.Items.OfType<IOrderCompoundItem>().Where(i => !i.Deleted).ToList()));

            return createOrderReq;
        }

        /// <summary>
        /// Emits each product followed directly by its own non-deleted, positive-sum modifiers, so
        /// a dish and its add-ons stay adjacent in the list. Errors are logged and rethrown with
        /// the original stack trace.
        /// </summary>
        private static List<Product> IikoProductToItem(List<IOrderProductItem> items)
        {
            try
            {
                var products = new List<Product>();

                foreach (IOrderProductItem orderProduct in items)
                {
                    var dish = new Product
                    {
                        DishId = orderProduct.Product.Id.ToString(),
                        DishName = orderProduct.Product.Name,
                        Count = orderProduct.Amount,
                        Sum = orderProduct.ResultSum,
                    };
                    products.Add(dish);

                    products.AddRange(IikoModifierToItem(orderProduct.AssignedModifiers
                        .Where(i => !i.Deleted && i.ResultSum > 0).ToList()));
                }

                return products;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("IikoProductToItem error", e);
                throw;
            }
        }

        /// <summary>
        /// Maps each modifier one-to-one to a Product with its amount and result sum, leaving all
        /// filtering to the callers. An empty list yields an empty list.
        /// </summary>
        private static List<Product> IikoModifierToItem(List<IOrderModifierItem> modifiers)
        {
            try
            {
                var products = new List<Product>();

                foreach (IOrderModifierItem modifier in modifiers)
                {
                    var dish = new Product
                    {
                        DishId = modifier.Product.Id.ToString(),
                        DishName = modifier.Product.Name,
                        Count = modifier.Amount,
                        Sum = modifier.ResultSum,
                    };
                    products.Add(dish);
                }

                return products;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static List<Product> IikoCompoundProductToItem(List<IOrderCompoundItem> compounds)
        {
            try
            {
                var products = new List<Product>();

                foreach (IOrderCompoundItem orderProduct in compounds)
                {
                    // A compound item with a secondary component is split into two half entries.
                    // For example, Amount 2 gives Count 1 for the primary and 1 for the secondary,
                    // each priced with its own component ResultSum. Without a secondary component
                    // the primary carries the full Amount.
                    var dish = new Product
                    {
                        DishId = orderProduct.PrimaryComponent.Product.Id.ToString(),
                        DishName = orderProduct.PrimaryComponent.Product.Name,
                        Count = orderProduct.SecondaryComponent != null
                            ? orderProduct.Amount / 2
                            : orderProduct.Amount,
                        Sum = orderProduct.PrimaryComponent.ResultSum,
                    };
                    products.Add(dish);

                    // Component and common modifiers are filtered only by Deleted, so zero-sum
                    // modifiers are included here, unlike the product path.
                    products.AddRange(IikoModifierToItem(orderProduct.PrimaryComponent.Modifiers
                        .Where(i => !i.Deleted).ToList()));

                    if (orderProduct.SecondaryComponent != null)
                    {
                        dish = new Product
                        {
                            DishId = orderProduct.SecondaryComponent.Product.Id.ToString(),
                            DishName = orderProduct.SecondaryComponent.Product.Name,
                            Count = orderProduct.Amount / 2,
                            Sum = orderProduct.SecondaryComponent.ResultSum,
                        };
                        products.Add(dish);

                        products.AddRange(IikoModifierToItem(orderProduct.SecondaryComponent.Modifiers
                            .Where(i => !i.Deleted).ToList()));
                    }

                    // Modifiers shared by the whole compound item follow both halves.
                    products.AddRange(IikoModifierToItem(orderProduct.CommonModifiers
                        .Where(i => !i.Deleted).ToList()));
                }

                return products;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
