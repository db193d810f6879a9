/*
 * Adds an online payment and a bonus payment to a POS order, driven by an external order's pay
 * status and sums, and records the payments it added on that external order. The method returns
 * early if the POS order already holds the online payment type. Otherwise it builds a payment
 * record for each missing type, submits the edit session only if something was added, and writes
 * the updated list back through the ref parameter. If the currency settings reject a fractional
 * sum, it re-reads the order and calls itself again with rounding on.
 */
using SymeVo.Sydafen;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Linq;
using static SymeVo.Sydafen.Extensions.EnumExtensions;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using SymeVo.Sydafen.Extensions;
using System.Collections.Generic;
using SymeVo.Sydafen.Enums;
using SymeVo.Sydafen.DTOs;

namespace SymeVo.Taldero.Helpers
{
    internal static class PaymentHelper
    {
        /// <summary>
        /// Returns true only when at least one payment item was added, because a null stub throws
        /// instead of returning. An already-present online payment or nothing to add gives false.
        /// </summary>
        internal static bool TryAddPayment(ref SydafenOrder sydafenOrder, IOrder order, bool isRounding)
        {
            try
            {
                // This checks the POS order's own payments, so a second call for an order that was
                // already paid adds nothing.
                if (order.Payments.FirstOrDefault(p => p.Type.Id == Sydafen.SydafenPlugin.SydafenPayment.Id) != null) return false;

                var isChangeOrder = false;
                var isNeedNotification = false;

                var session = PluginContext.Operations.CreateEditSession();

                INewPaymentItemStub stub = null;
                // The payment list is copied so that sydafenOrder.Payments stays untouched until
                // the reassignment below. A throw before that point leaves the caller's list as it
                // was.
                var layoutPayments = sydafenOrder.Payments == null
                    ? new List<SydafenPayment>()
                    : new List<SydafenPayment>(sydafenOrder.Payments);

                // Pay status and type are compared as strings against enum display names. The paid
                // branch needs the status to match the PaidByClient or PaidByAdmin name.
                var needPaySum =
                    (sydafenOrder.PayStatus == SydafenPaymentStatus.PaidByClient.DisplayName() || sydafenOrder.PayStatus == SydafenPaymentStatus.PaidByAdmin.DisplayName())
                    && (sydafenOrder.PaymentType == SydafenPaymentType.Prepay.DisplayName() || sydafenOrder.PayStatus != SydafenPaymentStatus.NotPaid.DisplayName());

                var credentials = Sydafen.SydafenPlugin.Credentials;
                var orderExternalData = order.TryGetOrderExternalDataByKey(Sydafen.SydafenPlugin.ExternalDataKey);
                var cardNumber = OrderExternalData.JsonDeserializer(orderExternalData)?.CardNumber;

                var products = order.Items
                    .OfType<IOrderProductItem>()
                    .Where(i => !i.Deleted)
                    .Select(x => new Product()
                    {
                        Id = x.Product.Id.ToString(),
                        Title = x.Product.Name,
                        Count = x.Amount,
                        Cost = x.Cost
                    }).ToList();

                // The online payment is added only when the external list has no record of that
                // payment type and needPaySum holds.
                if (layoutPayments.FirstOrDefault(p => p.PaymentTypeId == Sydafen.SydafenPlugin.SydafenPayment.Id.ToString()) == null && needPaySum)
                {
                    var layoutPayment = new SydafenPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        PaymentTypeId = Sydafen.SydafenPlugin.SydafenPayment.Id.ToString(),
                        Type = sydafenOrder.PaymentType,
                        Status = sydafenOrder.PayStatus
                    };

                    PluginContext.Log.Warn(
                        $"Payment for order {order.Number} ({order.Id}) - {sydafenOrder.ResultSum}");

                    // With isRounding false the sum keeps two decimals, e.g. 1234.567 becomes
                    // 1234.57; with it true it becomes 1235, for currency settings that reject
                    // fractions.
                    var notRoundSum = isRounding ? Math.Round(sydafenOrder.ResultSum) : Math.Round(sydafenOrder.ResultSum,2);

                    // The POS payment item reuses the record's GUID, which links the two.
                    stub = session.AddExternalPaymentItem(Guid.Parse(layoutPayment.Id), notRoundSum, true, null, null, Sydafen.SydafenPlugin.SydafenPayment, order);

                    // Throwing here skips SubmitChanges, so nothing from this session reaches the
                    // order.
                    if (stub == null) throw new Exception("Error add payment to order.");

                    layoutPayments.Add(layoutPayment);

                    isChangeOrder = true;
                    isNeedNotification = true;
                }

                if (layoutPayments.FirstOrDefault(p => p.PaymentTypeId == Sydafen.SydafenPlugin.SydafenExternalBonusPayment.Id.ToString()) == null && sydafenOrder.BonusSum > 0)
                {
                    var layoutPayment = new SydafenPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        PaymentTypeId = Sydafen.SydafenPlugin.SydafenExternalBonusPayment.Id.ToString(),
                        Type = sydafenOrder.PaymentType,
                        Status = sydafenOrder.PayStatus
                    };

                    PluginContext.Log.Warn(
                        $"Bonus to spent for order {order.Number} ({order.Id}) - {sydafenOrder.BonusSum}");

                    // Unlike the main sum, the bonus sum is not cut to two decimals when
                    // isRounding is false; it is passed as is.
                    stub = session.AddExternalPaymentItem(Guid.Parse(layoutPayment.Id), isRounding ? Math.Round(sydafenOrder.BonusSum) : sydafenOrder.BonusSum, true, null, null, Sydafen.SydafenPlugin.SydafenExternalBonusPayment, order);

                    if (stub == null) throw new Exception("Error add bonus to order.");

                    layoutPayments.Add(layoutPayment);

                    // A bonus payment alone sets no notification.
                    isChangeOrder = true;
                }

                if (isChangeOrder)
                {
                    // A single submit commits both items together. If nothing was added, the
                    // session is never submitted.
                    PluginContext.Operations.SubmitChanges(Sydafen.SydafenPlugin.Credentials, session);
                }

                sydafenOrder.Payments = new List<SydafenPayment>(layoutPayments);

                if (isNeedNotification)
                {
                    // The table number comes from the first table, so First throws if the order
                    // has no tables.
                    PluginContext.Operations.AddNotificationMessage($"Стол {order.Tables.First().Number}. Заказ №{order.Number} (на сумму {order.ResultSum} руб.) оплачен онлайн. Закройте заказ на кассе.",
                        Sydafen.SydafenPlugin.Sender);
                }

                return stub != null;
            }
            catch (ArgumentOutOfRangeException ex) when (!isRounding && ex.Message.Contains("doesn't fit for the currency settings"))
            {
                // The failure is logged only when FullLog is enabled, but the retry happens either
                // way.
                if (Sydafen.Properties.Settings.Default.FullLog)
                {
                    PluginContext.Log.Error("Error when try add payment. Change sum for add and trying again.", ex);
                }

                // The order is fetched again by id, and the call is retried with isRounding true.
                // The when filter skips the catch for rounded attempts, so this path retries at
                // most once. Because the ref list was not reassigned, the retry starts from the
                // original payments.
                return TryAddPayment(ref sydafenOrder, PluginContext.Operations.GetOrderById(order.Id), true);
            }
        }
    }
}
