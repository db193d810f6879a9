/*
 * Applies and maintains a flexible sum discount of one configured type on front-office orders,
 * driven by the Sydafen order records. TryAddDiscount replaces any discount of that type with the
 * record's DiscountSum. TryUpdateDiscount recomputes the discount from the percentage stored in
 * the order's external data against the order's current full sum, then writes the applied sum back
 * to the record. Both queue changes in one edit session, submit it with the plugin credentials,
 * and retry once with whole-number rounding when the currency rejects a two-place sum. CancelBill
 * cancels a bill and keeps the observer's set of cancelled-bill ids in step with the outcome.
 */
namespace SymeVo.Taldero.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Get.Common.Cache;
    using SymeVo.Sydafen;
    using SymeVo.Sydafen.DTOs;
    using SymeVo.Sydafen.Handlers;
    using SymeVo.Sydafen.Observers;
    using SymeVo.Sydafen.Properties;

    using Newtonsoft.Json;

    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Exceptions;

    /// <summary>
    /// Holds no state of its own; the shared collections it changes live in OrderObserver and
    /// SydafenOrderHandler.
    /// </summary>
    internal static class DiscountHelper
    {
        #region Internal Methods

        internal static void CancelBill(IOrder order)
        {
            try
            {
                // The id goes into the set before the API call and comes out again if the call
                // throws, so it remains only after a cancel that did not throw; the Contains check
                // keeps a single entry.
                if (!OrderObserver.CanceledBillOrdersIds.Contains(order.Id))
                {
                    OrderObserver.CanceledBillOrdersIds.Add(order.Id);
                }

                PluginContext.Operations.CancelBill(SydafenPlugin.Credentials, order);
                PluginContext.Log.Warn($"Bill cancelled by order #{order.Number}({order.Id}).");
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so callers get no signal that the bill stayed
                // open.
                if (OrderObserver.CanceledBillOrdersIds.Contains(order.Id))
                {
                    OrderObserver.CanceledBillOrdersIds.Remove(order.Id);
                }

                PluginContext.Log.Error($"Error cancel bill in order #{order.Number}({order.Id})");
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Returns false only when the discount type is not configured or the sum is not positive;
        /// otherwise true, whether changes were submitted or the discount already matched. The ref
        /// record is only passed on to the retry.
        /// </summary>
        internal static bool TryAddDiscount(ref SydafenOrder sydafenOrder, IOrder order, bool isRounding)
        {
            try
            {
                var deleteDiscount = false;
                var addDiscount = false;
                var flexibleDiscountType = PluginContext.Operations.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);
                if (flexibleDiscountType == null || sydafenOrder.DiscountSum <= decimal.Zero)
                {
                    return false;
                }

                PluginContext.Log.Warn($"Discount for order {order.Number} ({order.Id}) - {sydafenOrder.DiscountSum}");
                var session = PluginContext.Operations.CreateEditSession();
                var appliedFlexibleDiscount =
                    order.AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id == flexibleDiscountType.Id);

                // Rounding mode decides the sum sent to the currency check: 12.345 becomes 12.34
                // or 12.35 by banker's rounding with two places, and 12 when isRounding is true.
                var sumDiscount = isRounding ? decimal.Round(sydafenOrder.DiscountSum) : decimal.Round(sydafenOrder.DiscountSum, 2);
                if (appliedFlexibleDiscount != null)
                {
                    // An equal applied sum means nothing to change, so no session is submitted;
                    // with an applied 12.50 and a record of 12.5 the call ends here.
                    if (appliedFlexibleDiscount.DiscountSum == sumDiscount)
                    {
                        return true;
                    }

                    // The order is re-read by id for each session call instead of using the
                    // instance passed in.
                    session.DeleteDiscount(
                        appliedFlexibleDiscount.Discount,
                        PluginContext.Operations.GetOrderById(order.Id));
                    deleteDiscount = true;
                }

                // With whole-number rounding a sum below 0.5 becomes zero, so only the old
                // discount is removed.
                if (sumDiscount != decimal.Zero)
                {
                    session.AddFlexibleSumDiscount(sumDiscount, flexibleDiscountType, PluginContext.Operations.GetOrderById(order.Id));
                    addDiscount = true;
                }

                // Submitting only when something was queued avoids an empty submit.
                if (deleteDiscount || addDiscount)
                {
                    PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, session);
                }

                return true;
            }
            catch (ArgumentOutOfRangeException e) when (!isRounding && e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", e);
                }

                // Retries once with whole-number rounding on a freshly read order; if the rounded
                // sum is also rejected, the exception escapes the recursive call rather than
                // looping, because that call already has isRounding set and its own catch does
                // not apply then.
                return TryAddDiscount(ref sydafenOrder, PluginContext.Operations.GetOrderById(order.Id), true);
            }
        }

        /// <summary>
        /// The out record is null when no Sydafen order matches; otherwise it is set even on a
        /// false return, and its DiscountSum changes only on success.
        /// </summary>
        internal static bool TryUpdateDiscount(
            IOrder order,
            IOperationService os,
            out SydafenOrder sydafenOrder,
            bool isRounding = false)
        {
            try
            {
                OrderExternalData orderExternalData;

                IAppliedDiscountItem appliedRkeeperDiscount;
                decimal newDiscountSum;

                // Records are matched by the string form of the order id.
                sydafenOrder = SydafenOrderHandler.SydafenOrdersFromApi.FirstOrDefault(sydafen => sydafen.Id == order.Id.ToString());
                if (sydafenOrder == null)
                {
                    return false;
                }

                var extData = order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey);

                if (string.IsNullOrEmpty(extData))
                {
                    return false;
                }

                orderExternalData = OrderExternalData.JsonDeserializer(extData);

                if (orderExternalData == null)
                {
                    return false;
                }

                appliedRkeeperDiscount =
                order.AppliedDiscounts.FirstOrDefault(x => x.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);

                if (appliedRkeeperDiscount == null)
                {
                    return false;
                }

                // A zero stored percentage leaves the existing discount untouched.
                if (orderExternalData == null
                    || orderExternalData.DiscountPercent == decimal.Zero)
                {
                    return false;
                }

                // Remove before Add keeps one timestamp per order and refreshes it to now.
                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);
                var session = os.CreateEditSession();
                session.DeleteDiscount(appliedRkeeperDiscount.Discount, os.GetOrderById(order.Id));
                // FullSum is read from a fresh copy after the delete is queued; at 15 percent of
                // 250.30 the raw sum 37.545 becomes 37.54, or 38 when isRounding is true.
                order = os.GetOrderById(order.Id);

                var sumDiscount = isRounding
                                  ? decimal.Round(orderExternalData.DiscountPercent / 100 * order.FullSum)
                                  : decimal.Round(orderExternalData.DiscountPercent / 100 * order.FullSum, 2);
                session.AddFlexibleSumDiscount(sumDiscount, appliedRkeeperDiscount.Discount.DiscountType, os.GetOrderById(order.Id));
                os.SubmitChanges(SydafenPlugin.Credentials, session);

                var newAppliedRKeeperDiscount =
                    os.GetOrderById(order.Id).AppliedDiscounts
                        .FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);
                // The record takes the sum the API actually applied, not the locally computed one.
                newDiscountSum = newAppliedRKeeperDiscount.DiscountSum;

                sydafenOrder.DiscountSum = newDiscountSum;

                return true;
            }
            catch (ArgumentOutOfRangeException e) when (!isRounding && e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Error("Error update discount.", e);
                }

                // The retry starts over with a new session, so the unsubmitted session from the
                // failed attempt is dropped; order may already be the re-read copy.
                return TryUpdateDiscount(order, os, out sydafenOrder, true);
            }
        }

        #endregion
    }
}
