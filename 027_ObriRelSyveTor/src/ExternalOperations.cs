/*
 * Implements the kiosk loyalty interface for QR-code loyalty. Identify, check, checkout, the gift
 * listing and initialization do real work; every other operation throws an unsupported-operation
 * error. The state lives in two order external-data entries. The check-in entry is a JSON pair of
 * the service's answer and a map from gift item id to product id. The discounts entry maps an item
 * id to its discount list. TryIdentify writes both entries, CheckoutGuestOperation deletes them
 * together with the gifts, and ApplyDiscountsAndGiftedProductsOperation compares the gift map with
 * the order's current items.
 */
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Newtonsoft.Json;
using ObriRel.SyveTor.DTOs;
using ObriRel.SyveTor.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.SyveTor
{
    /// <summary>
    /// The kiosk's loyalty operations: the guest's QR code is checked in at SyveTor for the order,
    /// the gifts it grants are added to the order (at their discounted price) and the check-in and
    /// the per-item discounts are kept on the order for the closed-order report.
    /// </summary>
    public class ExternalOperations : ILoyaltyExternalOperationsProcessor
    {
        private readonly Helpers _helpers = new Helpers();

        /// <summary>
        /// A missing order is reported as IncorrectRequestArgument.
        /// </summary>
        private static IOrder RequireOrder(Guid orderId, IOperationService op)
            => op.TryGetOrderById(orderId) ?? throw new ExternalOperationException(ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"orderId\".");

        /// <summary>
        /// The entry is serialized as a value tuple, and reading it back as the same tuple type
        /// matches the way TryIdentify writes it. A missing entry gives a null answer and an empty
        /// gift map.
        /// </summary>
        private static (QrResponse Response, Dictionary<Guid, Guid> Gifts) ReadCheckin(IOrder order)
        {
            var data = order.TryGetOrderExternalDataByKey(SyveTorPlugin.ExternalDataCheckin);
            return string.IsNullOrEmpty(data) ? (null, new Dictionary<Guid, Guid>()) : JsonConvert.DeserializeObject<(QrResponse, Dictionary<Guid, Guid>)>(data);
        }

        /// <summary>
        /// Checks the QR in for the order, adds its gifts in one edit session and writes the check-in
        /// (response and gift item → product) and the per-item discounts to the order.
        /// </summary>
        public LoyaltyIdentifyGuestResponse TryIdentify(Guid orderId, string qr, IOperationService op)
        {
            if (string.IsNullOrWhiteSpace(qr))
                throw new ExternalOperationException(ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"identifier\": the QR code is empty.");
            var order = RequireOrder(orderId, op);
            // A missing answer or a refusal becomes an error. A refusal carries the service's
            // messages joined by spaces, or a default text when there are none.
            var qrResponse = SyveTorPlugin.SyveTorApiClient.Checkin(new QrRequest(qr, order))
                             ?? throw new ExternalOperationException(ExternalOperationErrorCode.OrderExternalOperationCustomError, "The loyalty service did not answer the check-in.");
            if (!qrResponse.Accepted)
                throw new ExternalOperationException(ExternalOperationErrorCode.OrderExternalOperationCustomError,
                    string.Join(" ", qrResponse.Messages?.Select(m => m.Text) ?? new[] { "The QR code was not accepted." }));

            // Gifts and discounts from an earlier check-in are kept and extended, so a second QR
            // code adds to them.
            var gifts = ReadCheckin(order).Gifts;
            var discountsData = order.TryGetOrderExternalDataByKey(SyveTorPlugin.ExternalDataOrderDiscounts);
            var discounts = string.IsNullOrEmpty(discountsData) ? new Dictionary<Guid, List<DiscountDTO>>() : JsonConvert.DeserializeObject<Dictionary<Guid, List<DiscountDTO>>>(discountsData);
            var customerName = qrResponse.Customer?.CustomerName;
            var additionalInfo = new List<AdditionalInfoViewModel>();

            if (qrResponse.MenuItems != null && qrResponse.MenuItems.Count > 0)
            {
                // The stub is kept as object because a gift may come back as either a product stub
                // or a compound stub.
                var giftStubs = new List<(object Stub, MenuItemDTO Item)>();
                var editSession = op.CreateEditSession();
                foreach (var menuItem in qrResponse.MenuItems)
                {
                    // A gift that can't be added is skipped; the rest of the session is still submitted.
                    try
                    {
                        giftStubs.Add((_helpers.AddGiftOrderItem(menuItem, editSession, order, order.Guests.First()), menuItem));
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Warn($"{ex}");
                    }
                }

                try
                {
                    // All gifts go in one SubmitChanges. If it throws, none of these gifts is
                    // recorded and the operator sees an error message, but the check-in itself is
                    // still saved below.
                    var submitted = op.SubmitChanges(editSession, SyveTorPlugin._credentials);
                    foreach (var (stub, item) in giftStubs)
                    {
                        Guid itemId, discountKey;
                        Resto.Front.Api.Data.Assortment.IProduct product;
                        string dataType;
                        // The stub type decides the popup data type and which id keys the item's
                        // discounts.
                        if (stub is INewOrderProductItemStub productStub)
                        {
                            var productItem = submitted.Get(productStub);
                            (itemId, discountKey, product, dataType) = (productItem.Id, productItem.Id, productItem.Product, "Product");
                        }
                        else
                        {
                            var compoundItem = submitted.Get((INewOrderCompoundItemStub)stub);
                            // Compound items are reported by their primary component (see OrderDTO).
                            (itemId, discountKey, product, dataType) = (compoundItem.Id, compoundItem.PrimaryComponent.Id, compoundItem.PrimaryComponent.Product, "Combo");
                        }
                        // The gift map is keyed by order item id, the same id that checkout and
                        // the gift listing look up.
                        gifts[itemId] = product.Id;
                        discounts[discountKey] = item.Discounts ?? new List<DiscountDTO>();
                        additionalInfo.Add(new AdditionalInfoViewModel
                        {
                            Operation = "Display",
                            Type = AdditionalInfoType.Popup,
                            DataType = dataType == "Product" ? AdditionalInfoDataType.Product : AdditionalInfoDataType.Combo,
                            Data = product.Id.ToString(),
                            Header = string.Format(Resources.Header, customerName),
                            Footer = string.Format(Resources.FooterGift, product.Name)
                        });
                    }
                }
                catch (Exception ex)
                {
                    op.AddErrorMessage(string.Format(Resources.Error_AddGiftsToOrder, order.Number), "SyveTor", null);
                    PluginContext.Log.Warn($"{ex}");
                }
            }
            else
            {
                additionalInfo.Add(new AdditionalInfoViewModel
                {
                    Operation = "Display",
                    Type = AdditionalInfoType.Popup,
                    DataType = AdditionalInfoDataType.Raw,
                    Header = string.Format(Resources.Header, customerName),
                    Footer = Resources.FooterCheckin
                });
            }

            // Order-level discounts of the answer belong to no item: kept under the empty id, they
            // are reported with the order's discounts.
            if (qrResponse.Discounts != null && qrResponse.Discounts.Count > 0)
                discounts[Guid.Empty] = qrResponse.Discounts;

            // The check-in key is rewritten whole: deleted first when present.
            order = op.GetOrderById(order.Id);
            if (!string.IsNullOrEmpty(order.TryGetOrderExternalDataByKey(SyveTorPlugin.ExternalDataCheckin)))
            {
                op.DeleteOrderExternalData(SyveTorPlugin.ExternalDataCheckin, order, SyveTorPlugin._credentials);
                order = op.GetOrderById(order.Id);
            }
            op.AddOrderExternalData(SyveTorPlugin.ExternalDataCheckin, JsonConvert.SerializeObject((qrResponse, gifts)), false, order, SyveTorPlugin._credentials);
            // The order is reloaded after each external-data change, so the next call sees the
            // current state.
            order = op.GetOrderById(order.Id);
            if (!string.IsNullOrEmpty(order.TryGetOrderExternalDataByKey(SyveTorPlugin.ExternalDataOrderDiscounts)))
            {
                op.DeleteOrderExternalData(SyveTorPlugin.ExternalDataOrderDiscounts, order, SyveTorPlugin._credentials);
                order = op.GetOrderById(order.Id);
            }
            op.AddOrderExternalData(SyveTorPlugin.ExternalDataOrderDiscounts, JsonConvert.SerializeObject(discounts), false, order, SyveTorPlugin._credentials);

            // CustomerId is the service's customer id, not a front client id. Gifts include those
            // from earlier check-ins on this order.
            return new LoyaltyIdentifyGuestResponse
            {
                CustomerId = qrResponse.Customer?.SyveTorId.ToString(),
                CustomerName = customerName,
                CustomerEmail = qrResponse.Customer?.CustomerEmail,
                WalletToReturn = null,
                PointsEnabled = false,
                LockCode = "",
                Verified = true,
                LoyaltyProvider = "SyveTor",
                AdditionalInfo = additionalInfo,
                Gifts = gifts.Select(g => new KioskGift { ItemId = g.Key, ProductId = g.Value }).ToList()
            };
        }

        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
            => TryIdentify(loyaltyIdentifyGuestRequest.OrderId, loyaltyIdentifyGuestRequest.Identifier, PluginContext.Operations);

        /// <summary>The QR code identifies the guest by itself: no code is asked for.</summary>
        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            if (string.IsNullOrWhiteSpace(loyaltyCheckGuestRequest.Identifier))
                throw new ExternalOperationException(ExternalOperationErrorCode.IncorrectRequestArgument, "Incorrect param \"identifier\": the QR code is empty.");
            // Checks only that the QR code is not blank and that the order exists; nothing is sent
            // to the service.
            RequireOrder(loyaltyCheckGuestRequest.OrderId, PluginContext.Operations);
            return new LoyaltyCheckGuestResponse { AuthRequiresVerification = false };
        }

        /// <summary>The guest leaves: the gifts still on the order are removed, and so is the check-in.</summary>
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            var op = PluginContext.Operations;
            var order = RequireOrder(loyaltyCheckOutRequest.OrderId, op);
            foreach (var giftItemId in ReadCheckin(order).Gifts.Keys)
            {
                // Gift items already removed or marked deleted are skipped. The order is reloaded
                // after each deletion.
                var item = order.Items.FirstOrDefault(i => i.Id == giftItemId && !i.Deleted);
                if (item == null) continue;
                op.DeleteOrderItem(order, item, SyveTorPlugin._credentials);
                order = op.GetOrderById(order.Id);
            }
            // Each key is deleted only when it holds data, and the order is reloaded after each
            // deletion.
            foreach (var key in new[] { SyveTorPlugin.ExternalDataCheckin, SyveTorPlugin.ExternalDataOrderDiscounts })
            {
                if (string.IsNullOrEmpty(order.TryGetOrderExternalDataByKey(key))) continue;
                op.DeleteOrderExternalData(key, order, SyveTorPlugin._credentials);
                order = op.GetOrderById(order.Id);
            }
            return new LoyaltyCheckOutResponse();
        }

        /// <summary>The gifts of the check-in as they stand on the order (removed ones marked deleted); the discounts are in their prices.</summary>
        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            var order = RequireOrder(loyaltyApplyDiscountsAndGiftedProductsRequest.OrderId, PluginContext.Operations);
            return new LoyaltyApplyDiscountsAndGiftedProductsResponse
            {
                Discounts = new List<Discount>(),
                GiftedProducts = ReadCheckin(order).Gifts.Select(g => new GiftedProduct
                {
                    ItemId = g.Key,
                    ProductId = g.Value,
                    IsSentToKiosk = true,
                    IsDeleted = !order.Items.Any(i => i.Id == g.Key && !i.Deleted)
                }).ToList()
            };
        }

        public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest)
            => new InitializeExternalPluginResponse { Compatible = true, ExternalPluginVersion = typeof(ExternalOperations).Assembly.GetName().Version.ToString() };

        /// <summary>
        /// Each unsupported operation throws IncorrectRequestArgument with the operation's name in
        /// the message.
        /// </summary>
        private static ExternalOperationException NotSupported(string operation)
            => new ExternalOperationException(ExternalOperationErrorCode.IncorrectRequestArgument, $"SyveTor loyalty by QR code does not support \"{operation}\".");

        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest) => throw NotSupported("loyaltyRegister");
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest) => throw NotSupported("loyaltyRequestCode");
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest) => throw NotSupported("loyaltyVerifyCode");
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest) => throw NotSupported("addCoupon");
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest) => throw NotSupported("holdAuth");
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest) => throw NotSupported("holdPayment");
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest) => throw NotSupported("orderChanged");
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest) => throw NotSupported("cancelPayment");
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest) => throw NotSupported("getImage");
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest) => throw NotSupported("selectOffers");
    }
}
