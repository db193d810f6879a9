/*
 * Runs loyalty-service calculations for an open order from handlers that each take the order, an
 * operation service and a view manager as one tuple. CreateAuthorizedOrder and
 * CreateAnonymousOrder make the first preorder request and save the result as JSON under the order
 * external data key "MindBoxCustomerInfo". ApplyDiscountsAndGiftedProductsOperation,
 * AddCouponOperation and Payment read that JSON back, request a new calculation and match the
 * order's own flexible-sum loyalty discount or payment to the service's figures. They then write
 * the refreshed result back under the same key. Promotion lines that differ from what was sent are
 * stored under a second key, "MindBoxSecondDrinkFree". Every order change uses the one static
 * _credentials object, and the order is read again by id around each change so each step works
 * from its current state.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.MindBox.DTOs;
using ObriRel.MindBox.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObriRel.MindBox
{
    /// <summary>
    /// All members are static, so handlers share no instance state; _credentials is the only stored
    /// value they have in common.
    /// </summary>
    public class TestButton
    {
        /// <summary>
        /// Authorizes a fixed phone number, reads its balances, asks for an authorized preorder
        /// that spends nothing, and saves the merged result as the data the later handlers
        /// deserialize. Any exception is logged and swallowed, so on failure nothing is saved and
        /// the order keeps no loyalty data.
        /// </summary>
        public static void CreateAuthorizedOrder((IOrder order, IOperationService os, IViewManager vm) tuple)
        {
            try
            { 
                var orderId = tuple.order.Id;
                var order = PluginContext.Operations.GetOrderById(orderId);
                var couponNumber = "";
                var response = new CustomerInfoResponse();

                PluginContext.Log.Info("Starting customer authorization for phone: 79000000000");
                var authorizeRequest = new AuthorizationRequest("79000000000", QrContainsType.Phone);
                // The authorization result is not kept; the flow only needs this call to return
                // without throwing before the balance is read.
                MindBoxPlugin.MindBoxApiClient.GetAuthorization(authorizeRequest);
                PluginContext.Log.Info("Customer authorization completed");

                
                PluginContext.Log.Info("Retrieving customer balance for phone: 79000000000");
                var infoRequest = new AuthorizationRequest("79000000000", QrContainsType.Phone);
                var customerInfo = MindBoxPlugin.MindBoxApiClient.GetCustomerInfo(infoRequest);
                // Only the first balance is looked at; with no info or no balances the logged
                // figure falls back to 0.
                var availableBalance = customerInfo?.Balances?.FirstOrDefault()?.Available ?? 0M;
                PluginContext.Log.Info($"Customer balance retrieved. Available points: {availableBalance}");

                // The first balance's type is sent with zero spend, and couponNumber is still
                // empty here, so the preorder reflects the order with no points or coupon applied.
                var authorizedOrderRequest = new CustomerOrderRequest(order, "79000000000", customerInfo?.Balances?.FirstOrDefault()?.BalanceType, 0, 0, false, couponNumber);
                var authorizedOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(authorizedOrderRequest);

                // Customer, bonus points and coupons are taken from the request and overwrite the
                // response's values, so the saved record shows what was sent; later handlers read
                // BonusPoints and Coupons back from this record to rebuild their requests.
                response.Customer = authorizedOrderRequest.Customer;
                response.Order = authorizedOrderResponse.Order;
                response.Balances = customerInfo.Balances;
                response.Order.BonusPoints = authorizedOrderRequest.Order.BonusPoints;
                response.Order.Coupons = authorizedOrderRequest.Order.Coupons;

                AddOrderExternalData(orderId, response, tuple.os);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("[MindBox] Error creating authorized order: " + ex.Message + "\n" + ex.StackTrace);
            }

        }


        /// <summary>
        /// Same first step for a guest with no customer: only Order is saved, so the later handlers
        /// see Customer as null, ApplyDiscountsAndGiftedProductsOperation takes its anonymous
        /// branch, and AddCouponOperation makes no change to the order.
        /// </summary>
        public static void CreateAnonymousOrder((IOrder order, IOperationService os, IViewManager vm) tuple)
        {
            try
            {
                var response = new CustomerInfoResponse();

                var anonymousOrderRequest = new CustomerOrderRequest(tuple.order, 0, false, "");
                var anonymousOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAnonymousPreorder(anonymousOrderRequest);
                var guestRoundDiscount = Helpers.GetGuestRoundDiscount(tuple.order);

                response.Order = anonymousOrderResponse.Order;
                AddOrderExternalData(tuple.order.Id, response, tuple.os);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error creating anonymous order: " + ex.Message + "\n" + ex.StackTrace);
            }

        }

        /// <summary>
        /// Recalculates the order with the saved coupon and bonus points, then replaces or removes
        /// the loyalty discount so the order total matches the service's total plus spent points.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public static void ApplyDiscountsAndGiftedProductsOperation((IOrder order, IOperationService os, IViewManager vm) tuple)
        {
            var response = new LoyaltyApplyDiscountsAndGiftedProductsResponse();
            Thread.Sleep(500);  

            var orderId = tuple.order.Id;
            var order = PluginContext.Operations.GetOrderById(orderId);
            var guestRoundDiscount = Helpers.GetGuestRoundDiscount(order);
            decimal bonusPoints = 0;

            var discounts = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo");
            var discountItem = order.Discounts.FirstOrDefault(i => i.DiscountType.Id == MindBoxPlugin.DiscountType.Id);
            // appliedDiscountSum is what the loyalty discount now takes off the order, 0 when
            // there is none; discountItem is the discount entry that DeleteDiscount needs.
            var appliedDiscountSum = order.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == MindBoxPlugin.DiscountType.Id)?.DiscountSum ?? 0;
            decimal discountDifference = 0;
            var previousCustomerInfo = new CustomerInfoResponse();
            // A null result from deserialization throws; a missing key that deserializes to null
            // ends the handler before any request is made.
            var updatedCustomerInfo = JsonConvert.DeserializeObject<CustomerInfoResponse>(discounts)
                                      ?? throw new ExternalOperationException(OrderExternalDataStatus.OrderDontContainsExtData, "Order is not contains identify ext data.");

            // An order total equal to the service's last total means nothing changed since the
            // last calculation, so no request is made and nothing is saved.
            if (order.ResultSum == updatedCustomerInfo.Order.TotalPrice) return;

            // Coupon and bonus points carry over from the saved record, so the new calculation
            // keeps the coupon and spend chosen earlier.
            var couponNumber = updatedCustomerInfo.Order.Coupons?.FirstOrDefault()?.Ids[Settings.Default.CodePropName] ?? string.Empty;
            bonusPoints = updatedCustomerInfo.Order.BonusPoints?.FirstOrDefault().Amount ?? 0;
            var balanceType = updatedCustomerInfo.Customer == null ? null : Helpers.GetBalance(updatedCustomerInfo);

            // A saved record without a customer is recalculated as an anonymous preorder with zero
            // spend; otherwise the customer's phone and balance type are sent.
            var authorizedOrderRequest = updatedCustomerInfo.Customer == null
                ? new CustomerOrderRequest(order, 0, false, couponNumber)
                : new CustomerOrderRequest(order, updatedCustomerInfo.Customer.MobilePhone, balanceType.BalanceType, bonusPoints, 0, false, couponNumber);
            var authorizedOrderResponse = updatedCustomerInfo.Customer == null
                ? MindBoxPlugin.MindBoxApiClient.GetAnonymousPreorder(authorizedOrderRequest)
                : MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(authorizedOrderRequest);

            // The main balance's spent amount from the response replaces the requested points;
            // when no entry matches, the requested amount stays.
            bonusPoints = authorizedOrderResponse.Order.BonusPointsInfoPerBalanceType?.FirstOrDefault(i => i.BalanceType.Ids[Settings.Default.MainBalancePropName].Equals(Settings.Default.MainBalanceValue))?.SpentAmountForCurrentOrder ?? bonusPoints;


            // Despite its name, this object holds the new calculation and is what gets saved at
            // the end.
            previousCustomerInfo.Customer = authorizedOrderRequest.Customer;
            previousCustomerInfo.Order = authorizedOrderResponse.Order;
            previousCustomerInfo.Balances = updatedCustomerInfo.Balances;
            previousCustomerInfo.Order.BonusPoints = authorizedOrderRequest.Order.BonusPoints;
            previousCustomerInfo.Order.Coupons = authorizedOrderRequest.Order.Coupons;

            discountDifference = CalculateDiscountDifference(order, authorizedOrderResponse, appliedDiscountSum, guestRoundDiscount, bonusPoints);

            // When the current loyalty discount already equals the needed amount, the order is
            // left as it is and the saved record is not rewritten.
            if(discountItem != null && appliedDiscountSum != 0 && appliedDiscountSum == discountDifference)
                return; 

            // Promotion lines are stored before the discount changes, from the same response used
            // for the difference.
            AddItemsWithPromocode(orderId, authorizedOrderRequest, authorizedOrderResponse, tuple.os);
            // Removing the old discount raises ResultSum, so the difference is worked out again
            // with appliedDiscountSum 0 and a fresh rounding sum; for example, ResultSum 900 with
            // 100 removed becomes 1000, and 1000 + 0 + 0.5 - 900 gives the same 100.5 as before.
            if (discountDifference != 0 && discountItem != null)
            {
                order = PluginContext.Operations.GetOrderById(orderId); 
                PluginContext.Operations.DeleteDiscount(discountItem, order, TestButton._credentials);
                order = PluginContext.Operations.GetOrderById(orderId); 
                guestRoundDiscount = Helpers.GetGuestRoundDiscount(order);
                discountDifference = CalculateDiscountDifference(order, authorizedOrderResponse, 0, guestRoundDiscount, bonusPoints);

                PluginContext.Log.Info($"Updated discount amount: {discountDifference}");
            }
            else if (discountItem != null)
            {
                order = PluginContext.Operations.GetOrderById(orderId);
                PluginContext.Operations.DeleteDiscount(discountItem, order, TestButton._credentials);
            }

            // Only a positive difference becomes a discount; zero or negative leaves the order
            // without a loyalty discount.
            if (discountDifference > 0)
            {
                var discountSumByOrderItemId = new Dictionary<Guid, decimal>();

                // The new discount is set on the order, and the per-item split is then read from
                // the discount now on the order.
                order = PluginContext.Operations.GetOrderById(orderId); 
                // The order is read again after the discount is added so that its per-item split,
                // worked out by the order, can be copied.
                PluginContext.Operations.AddFlexibleSumDiscount(discountDifference, MindBoxPlugin.DiscountType, order, TestButton._credentials);
                order = PluginContext.Operations.GetOrderById(orderId);
                var mindBoxAppliedDiscounts = order.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == MindBoxPlugin.DiscountType.Id);
                if (mindBoxAppliedDiscounts != null)
                {
                    // Items are copied once each; a repeated key keeps the first sum seen.
                    foreach (var discount in mindBoxAppliedDiscounts.DiscountSumByOrderItemId)
                    {
                        if (!discountSumByOrderItemId.ContainsKey(discount.Key))
                        {
                            discountSumByOrderItemId.Add(discount.Key, discount.Value);
                        }
                    }
                }

                // Describes the added discount with its total and per-item split.
                response.Discounts = new List<Discount>
                {
                    new Discount
                    {
                        DiscountTypeId = MindBoxPlugin.DiscountType.Id,
                        DiscountSum = discountDifference,
                        DiscountTypeName = MindBoxPlugin.DiscountType.Name,
                        DiscountSumByOrderItemId = discountSumByOrderItemId,
                    },
                };
            }

            // Saved in every path that reaches here, including when no discount was added.
            AddOrderExternalData(tuple.order.Id, previousCustomerInfo, tuple.os);
        }

        /// <summary>
        /// Gives the discount still needed: the order total before loyalty discount and guest
        /// rounding, minus the service total and spent points. Example: ResultSum 900, applied
        /// discount 100, rounding 0.5, service total 850, points 50 gives 1000.5 - 900 = 100.5.
        /// </summary>
        private static decimal CalculateDiscountDifference(IOrder order, CustomerInfoResponse response, decimal appliedDiscountSum, decimal guestRoundDiscountSum, decimal bonusPoints)
        {
            return order.ResultSum + appliedDiscountSum + guestRoundDiscountSum - (response.Order.TotalPrice + bonusPoints);
        }

        /// <summary>
        /// Finds response lines that differ from the request and stores, per product, all of that
        /// product's response lines as request-style lines. Equal line counts on both sides end the
        /// method without storing anything.
        /// </summary>
        private static void AddItemsWithPromocode(Guid orderId, CustomerOrderRequest authorizedOrderRequest, CustomerInfoResponse authorizedOrderResponse, IOperationService os)
        { 
            var order = PluginContext.Operations.GetOrderById(orderId);

            var linesResponse = authorizedOrderResponse.Order.Lines;
            var linesRequest = authorizedOrderRequest.Order.Lines;
            
            if(linesResponse.Count == linesRequest.Count) return;

            var positionsWithPromocode = new List<Line>();
            var productsWithPromocode = new HashSet<string>();

            foreach (var lineResponse in linesResponse)
            {
                // Request and response lines are paired by LineNumber; a response line with no
                // partner counts as changed.
                var lineRequest = linesRequest.FirstOrDefault(l => lineResponse.LineNumber == l.LineNumber);
                var responseProductId = lineResponse.Product.Ids[Settings.Default.ProductIdPropName];

                // A paired line that Helpers.AreLinesEqual judges equal needs no storing.
                if (lineRequest != null && Helpers.AreLinesEqual(lineResponse, lineRequest)) continue;

                var productId = lineResponse.Product?.Ids?[Settings.Default.ProductIdPropName];
                // Each product is handled once; lines without a product id are skipped.
                if (string.IsNullOrEmpty(productId) || productsWithPromocode.Contains(productId))
                    continue;

                // All response lines of the product are taken, including unchanged ones, so the
                // stored set covers the product's full quantity.
                var linesWithSameProduct = linesResponse
                    .Where(l => l.Product?.Ids?[Settings.Default.ProductIdPropName] == productId)
                    .ToList();

                positionsWithPromocode.AddRange(GetPositionsWithPromocode(linesWithSameProduct));
                productsWithPromocode.Add(productId);
            }
            
            if (positionsWithPromocode.Any())
            {
                AddOrderExternalData(orderId, positionsWithPromocode, os);
            }
        }

        /// <summary>
        /// Stores promotion lines under "MindBoxSecondDrinkFree" as JSON without null fields; a
        /// null or empty list writes nothing.
        /// </summary>
        private static void AddOrderExternalData(Guid orderId, List<Line> lines, IOperationService os)
        {
            if (lines == null || !lines.Any()) return;

            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            var order = PluginContext.Operations.GetOrderById(orderId);

            os.AddOrderExternalData("MindBoxSecondDrinkFree", JsonConvert.SerializeObject(lines, jsonSettings), false, order, _credentials);
        }

        /// <summary>
        /// Turns response lines into request-style lines: price, quantity, line number and product
        /// id are kept, the status is set to the configured paid value, and only promotions of type
        /// "external" are kept, with their amounts.
        /// </summary>
        private static List<Line> GetPositionsWithPromocode(List<Line> linesResponse)
        {
            var lines = new List<Line>();

            foreach (var line in linesResponse)
            {
                var requestedLine = new Line
                {
                    BasePricePerItem = line.BasePricePerItem,
                    Quantity = line.Quantity,
                    LineNumber = line.LineNumber,
                    Product = new EntityIdContainer().SetId(Settings.Default.ProductIdPropName, line.Product?.Ids?[Settings.Default.ProductIdPropName]),
                    Status = new EntityIdContainer().SetId(Settings.Default.ExternalIdPropName, Settings.Default.PaidStatusValue),
                    RequestedPromotions = line.AppliedPromotions
                    ?.Where(p => p.Promotion?.Type == "external")
                    .Select(p => new RequestedPromotion
                    {
                        Amount = p.Amount,
                        Promotion = new EntityIdContainer()
                        .SetId(Settings.Default.ExternalIdPropName, p.Promotion.Ids[Settings.Default.ExternalIdPropName]),
                    })
                    .ToList()
                };

                lines.Add(requestedLine);
            }
            return lines;
        }

        /// <summary>
        /// Returns the sum of the first applied discount whose type has the first name; if none has
        /// it, the first with the second name, else 0.
        /// </summary>
        private static decimal GetGuestRoundDiscount(IOrder order)
        {
            var discountItem = order.AppliedDiscounts
                .FirstOrDefault(i => i.Discount.DiscountType.Name.Equals("Округление в пользу гостя"));
            if (discountItem == null)
                return order.AppliedDiscounts
                    .FirstOrDefault(i => i.Discount.DiscountType.Name
                        .Equals("Округление цены за единицу в пользу гостя"))?.DiscountSum ?? 0;

            return discountItem.DiscountSum;
        }

        /// <summary>
        /// Applies a fixed coupon code to an identified customer's order, matches the loyalty
        /// discount to the new total and prepares a popup announcing the code. Data saved without a
        /// customer leaves the order and the saved data unchanged.
        /// </summary>
        public static void AddCouponOperation((IOrder order, IOperationService os, IViewManager vm) tuple)
        {
            var response = new LoyaltyAddCouponResponse
            {
                AdditionalInfo = new List<AdditionalInfoViewModel>(),
                Gifts = new List<KioskGift>()
        };
            var additionalInfo = new List<AdditionalInfoViewModel>();
            var orderId = tuple.order.Id;
            var order = PluginContext.Operations.GetOrderById(tuple.order.Id);

            var couponNumber = "TEST" + "123";
            var guestRoundDiscount = Helpers.GetGuestRoundDiscount(order);
            decimal bonusPoints = 0;

            PluginContext.Log.Info($"Order {order.Number} [{orderId}] - Initial result sum: {order.ResultSum}, Guest rounding discount sum: {guestRoundDiscount}");

            var discounts = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo");
            var discountItem = order.Discounts.FirstOrDefault(i => i.DiscountType.Id == MindBoxPlugin.DiscountType.Id);
            var appliedDiscountSum = order.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == MindBoxPlugin.DiscountType.Id)?.DiscountSum ?? 0;
            decimal discountDifference = 0;

            var previousCustomerInfo = new CustomerInfoResponse();

            var updatedCustomerInfo = JsonConvert.DeserializeObject<CustomerInfoResponse>(discounts)
                                      ?? throw new ExternalOperationException(OrderExternalDataStatus.OrderDontContainsExtData, "Order is not contains identify ext data.");

            if (updatedCustomerInfo.Customer != null)
            {
                // The saved first bonus-point amount is sent again so the coupon is tested
                // alongside the earlier spend.
                bonusPoints = updatedCustomerInfo.Order.BonusPoints.FirstOrDefault()?.Amount ?? 0;
                var balanceType = Helpers.GetBalance(updatedCustomerInfo);

                var authorizedOrderRequest = new CustomerOrderRequest(order, updatedCustomerInfo.Customer.MobilePhone, balanceType.BalanceType, bonusPoints, 0, false, couponNumber);

                var authorizedOrderResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(authorizedOrderRequest);

                bonusPoints = authorizedOrderResponse.Order.BonusPointsInfoPerBalanceType?.FirstOrDefault(i => i.BalanceType.Ids[Settings.Default.MainBalancePropName].Equals(Settings.Default.MainBalanceValue))?.SpentAmountForCurrentOrder ?? bonusPoints;
                previousCustomerInfo.Customer = authorizedOrderRequest.Customer;
                previousCustomerInfo.Order = authorizedOrderResponse.Order;
                previousCustomerInfo.Balances = updatedCustomerInfo.Balances;
                previousCustomerInfo.Order.BonusPoints = authorizedOrderRequest.Order.BonusPoints;
                previousCustomerInfo.Order.Coupons = authorizedOrderRequest.Order.Coupons;
                // Promotion lines are stored before the discount is worked out, using this
                // coupon's response.
                AddItemsWithPromocode(orderId, authorizedOrderRequest, authorizedOrderResponse, tuple.os);

                // The existing loyalty discount is added back in, so a coupon that changes nothing
                // gives 0 here.
                discountDifference = CalculateDiscountDifference(order, authorizedOrderResponse, appliedDiscountSum, guestRoundDiscount, bonusPoints);

                // A zero difference means the coupon changed nothing. In that case the coupon is
                // cleared from the saved data, and the promo-line data and any earlier loyalty
                // discount are removed.
                if (discountDifference != 0)
                {
                    if (discountItem != null)
                    {
                        order = PluginContext.Operations.GetOrderById(orderId);
                        tuple.os.DeleteDiscount(discountItem, order, TestButton._credentials);
                        order = PluginContext.Operations.GetOrderById(orderId);
                        guestRoundDiscount = Helpers.GetGuestRoundDiscount(order);
                        discountDifference = CalculateDiscountDifference(order, authorizedOrderResponse, 0, guestRoundDiscount, bonusPoints);

                        PluginContext.Log.Info($"Updated discount amount: {discountDifference}");
                    }

                    // The new discount is set and the promo code message is shown only when the
                    // coupon led to a positive discount.
                    if (discountDifference > 0)
                    {
                        order = PluginContext.Operations.GetOrderById(orderId);
                        tuple.os.AddFlexibleSumDiscount(discountDifference, MindBoxPlugin.DiscountType, order, TestButton._credentials);
                        additionalInfo.Add(new AdditionalInfoViewModel
                        {
                            Operation = "Display",
                            Type = Get.Component.KioskExternalOperations.Enums.AdditionalInfoType.Popup,
                            DataType = Get.Component.KioskExternalOperations.Enums.AdditionalInfoDataType.Raw,
                            Data = couponNumber,
                            Header = $"Промокод \"{couponNumber}\" активирован",
                            Footer = ""
                        });
                    }
                }
                else
                {
                    previousCustomerInfo.Order.Coupons?.Clear();
                    order = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteOrderExternalData("MindBoxSecondDrinkFree", order, TestButton._credentials);
                    order = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Operations.DeleteOrderExternalData("MindBoxSecondDrinkFree", order, TestButton._credentials);
                    if (discountItem != null)
                    {
                        order = PluginContext.Operations.GetOrderById(orderId);
                        tuple.os.DeleteDiscount(discountItem, order, TestButton._credentials);
                    }
                }

                // The record is saved in both branches; in the zero case its coupon list has been
                // cleared.
                AddOrderExternalData(orderId, previousCustomerInfo, tuple.os);
            }

            // Only popup info is set on the response; it stays empty when no positive discount was
            // added.
            response.AdditionalInfo = additionalInfo;
        }

        /// <summary>
        /// Stores the customer and order record under "MindBoxCustomerInfo" as indented JSON
        /// without null fields, the key every handler reads back.
        /// </summary>
        private static void AddOrderExternalData(Guid orderId, CustomerInfoResponse updatedCustomerInfo, IOperationService os)
        {
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented
            };
            var order = PluginContext.Operations.GetOrderById(orderId);

            os.AddOrderExternalData("MindBoxCustomerInfo", JsonConvert.SerializeObject(updatedCustomerInfo, jsonSettings), false, order, _credentials);

        }

        /// <summary>
        /// Asks the service to spend a fixed 90 points, lowers the amount to what the service
        /// allows, and, when the service reports the order as "Calculated", saves the record and
        /// adds an external payment item of that amount. Any other status throws with the service's
        /// description.
        /// </summary>
        public static void Payment((IOrder order, IOperationService os, IViewManager vm) tuple)
        {
            var orderId = tuple.order.Id;
            var valueToPay = 90M;
            // A missing order throws before any external data is read.
            var order = PluginContext.Operations.TryGetOrderById(orderId)
                        ?? throw new ExternalOperationException(OrderExternalDataStatus.OrderDontContainsExtData, "Incorrect param \"orderId\".");
            var orderExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo");

            // Empty data is rejected before deserialization, with its own message.
            if (string.IsNullOrEmpty(orderExternalData))
                throw new ExternalOperationException(OrderExternalDataStatus.OrderDontContainsExtData, "Order is not contains identify ext data.");

            var identifyInfo = JsonConvert.DeserializeObject<CustomerInfoResponse>(orderExternalData)
                               ?? throw new ExternalOperationException(OrderExternalDataStatus.OrderDontContainsExtData, "Cannot parse order ext data to identify info.");


            var couponNumber = identifyInfo.Order.Coupons?.FirstOrDefault()?.Ids[Settings.Default.CodePropName] ?? "";
            var balanceType = Helpers.GetBalance(identifyInfo);
            var paymentRequest = new CustomerOrderRequest(order, identifyInfo.Customer.MobilePhone, balanceType.BalanceType, valueToPay, 0, false, couponNumber);
            var paymentResponse = MindBoxPlugin.MindBoxApiClient.GetAuthorizedPreorder(paymentRequest);
            // With no matching main balance entry the allowed amount is 0, so the payment item
            // becomes 0.
            var newAvailablePoints = paymentResponse.Order.BonusPointsInfoPerBalanceType?.FirstOrDefault(i => i.BalanceType.Ids[Settings.Default.MainBalancePropName].Equals(Settings.Default.MainBalanceValue))
                ?.SpentAmountForCurrentOrder ?? 0;

            // Example: the service allows 60, so 60 is paid and a warning logged; an allowance
            // above 90 leaves 90.
            if (newAvailablePoints < valueToPay)
            {
                PluginContext.Log.Warn($"An error occurred when attempting to debit amount {valueToPay}. The available amount for debiting is {newAvailablePoints}");
                valueToPay = newAvailablePoints;
            }
            
            
            if (paymentResponse.Order.ProcessingStatus == "Calculated")
            {
                var additionalInfo = new CustomerInfoResponse
                {
                    Customer = paymentRequest.Customer,
                    Order = paymentResponse.Order,
                    Balances = identifyInfo.Balances

                };
                // The saved bonus points are those of the request, which was built with 90 before
                // any lowering.
                additionalInfo.Order.BonusPoints = paymentRequest.Order.BonusPoints;
                additionalInfo.Order.Coupons = paymentRequest.Order.Coupons;

                AddOrderExternalData(orderId, additionalInfo, tuple.os);
                order = PluginContext.Operations.GetOrderById(orderId);
                // The payment item is added after the record is saved, against a freshly read
                // order.
                tuple.os.AddExternalPaymentItem(valueToPay, false, null, null, MindBoxPlugin.PaymentType, order, _credentials, null);
            }
            else
            {
                throw new ExternalOperationException(ExternalOperationResult.OperationFailed, paymentResponse.Order.StatusDescription);
            }
        }
        /// <summary>
        /// Set once, on first use of the class, before any handler runs; if PIN authentication
        /// throws, the class fails with a TypeInitializationException and no handler can run.
        /// </summary>
        private static ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoPin);
    }
}
