/*
 * Adapts the plugin's orders, guests and wallets to a transport API client library and exposes its
 * asynchronous calls mostly as blocking methods. The organization id and API key are read once
 * from settings into statics, and the terminal group id comes from the plugin class.
 * CalculateOrder converts an open order's product and compound items, its non-card discounts and
 * its combos into the library's request model. HoldMoney and CancelHoldMoney keep the plugin's
 * hold-transaction cache in step with the server. Errors raised by the library are shown to the
 * operator through OnTransportError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Get.IikoTransportApiClient;
using Get.IikoTransportApiClient.DTOs.Exceptions;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Get.IikoTransportApiClient.DTOs.Response.Organizations;
using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.PaymentTypes;
using Get.IikoTransportApiClient.Handlers;
using Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Get.IikoTransportApiClient.Responses.Orders;
using ObriRel.Front.IIkoCard5.Properties;
using Resto.Front.Api;
using Order = Get.IikoTransportApiClient.DTOs.Request.Generals.Order;
using Item = Get.IikoTransportApiClient.DTOs.Request.Generals.Item;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;

using System.Collections.Concurrent;
using Get.Component.ExternalOperations;
using Get.Component.ExternalOperations.Exeptions;
using Get.IikoTransportApiClient.Enums;
using Get.IikoTransportApiClient.Responses.Delivery.RetrieveDeliveryOrders;
using Get.IikoTransportApiClient.Requests.Delivery.RetrieveDeliveryOrders;

namespace ObriRel.Front.IIkoCard5
{
    public class TransportApiClient : IDisposable
    {
        /// <summary>
        /// Static, so these are read once per process, and later changes to the settings do not
        /// reach them.
        /// </summary>
        public static readonly Guid OrganizationId = Properties.Settings.Default.OrganizationId;
        public static readonly string ApiKey = Properties.Settings.Default.ApiKey;

        private const string AppId = "YOUR_APP_ID";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";
        
        /// <summary>
        /// Library client created with the API key, base URL and timeout. It is disposed together
        /// with this wrapper.
        /// </summary>
        private Get.IikoTransportApiClient.TransportApiClient _transportApiClient;
        private readonly bool _logging;
        private readonly string _baseUrl;
        private readonly TimeSpan _requestTimOut;

        /// <summary>
        /// The sender text only labels the startup log line.
        /// </summary>
        public TransportApiClient(string sender)
        {
            _logging = Properties.Settings.Default.FullLogging;
            _baseUrl = Properties.Settings.Default.TransportApiUrl;
            // The setting is in milliseconds, so 30000 becomes 30 seconds, and the value is fixed
            // for this instance.
            _requestTimOut = TimeSpan.FromMilliseconds(Properties.Settings.Default.RequestTimOut);
            // Library log output is routed to the plugin log.
            _transportApiClient = new Get.IikoTransportApiClient.TransportApiClient(ApiKey, _baseUrl, _requestTimOut) { Logger = PluginContext.Log.Info };
            // Library transport errors reach OnTransportError for as long as this instance lives.
            _transportApiClient.TransportError += OnTransportError;
            PluginContext.Log.Info($"[{sender}] transport API at {_baseUrl}");
        }
        
        public List<Organization> GetOrganizations()
        {
            // Blocks on the task, as most methods here do, so failures surface wrapped in
            // AggregateException.
            var organizations = _transportApiClient.GetOrganizations(null, true, false).Result;
            return organizations;
        }

        public List<PaymentType> GetPaymentTypes()
        {
            var paymentTypesResponse = _transportApiClient.GetPaymentTypes(new List<Guid> { OrganizationId }, false).Result;
            // Null when the library returns no response.
            return paymentTypesResponse?.PaymentTypesList;
        }

        public bool CheckTerminalAvailability()
        {
            // Checks only the configured organization and the plugin's terminal group.
            return _transportApiClient.CheckTerminalAvailability(new List<Guid> { OrganizationId }, new List<Guid> { IIkoCard5Plugin.TerminalGroupId }, false).Result;
        }

        public async Task<List<Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions.Program>> GetLoyaltyPrograms()
        {
            return await _transportApiClient.GetLoyaltyPrograms(OrganizationId, false);
        }

        public List<ManualCondition> GetManualConditions()
        {
            var manualConditionApiItem = _transportApiClient.GetManualConditions(OrganizationId).Result;
            // A null from the library becomes an empty list, so callers can enumerate it directly.
            return manualConditionApiItem ?? new List<ManualCondition>();
        }

        public CalculateOrderResponse CalculateOrder(IOrder order)
        {
            // Only the first customer of the order is used. With no customer attached, this is
            // Guid.Empty.
            Guid customerId = order.CustomerIds.FirstOrDefault();
            var host = PluginContext.Operations.GetClientById(customerId);
            var items = BuildOrderItems(order);

            var orderToCalculate = new Order
            {
                OrderTypeId = order.OrderType.Id,
                Phone = host.Phones.FirstOrDefault(p => p.IsMain)?.Value,
                Items = items,
                Guests = new Guests
                {
                    Count = order.EstimatedGuestsCount
                }
            };

            // Keeps rounding discounts, plus any discount whose type name differs from the card
            // discount type. Each one is sent as a fixed sum tagged RMS. For example, an order
            // with a rounding entry and a card-type discount sends only the rounding entry.
            var discounts = order.AppliedDiscounts
                .Where(i => i.IsRounding || i.Discount.DiscountType.Name != "iikoCard")
                .Select(d => new Get.IikoTransportApiClient.DTOs.Request.Generals.Discount
                {
                    DiscountTypeId = d.Discount.DiscountType.Id,
                    Sum = d.DiscountSum,
                    Type = "RMS"
                }).ToList();

            // Discount info, with the guest's card track, is attached only when at least one
            // discount survives the filter.
            if (discounts.Any())
            {
                // The guest's card number is passed through CardProcessor before being sent as the
                // track.
                var cardNumber = CardProcessor.ParseCardNumber(host.CardNumber, true);

                orderToCalculate.DiscountsInfo = new DiscountsInfo
                {
                    Card = new Get.IikoTransportApiClient.DTOs.Response.Generals.Card { Track = cardNumber },
                    FixedLoyaltyDiscounts = true,
                    Discounts = discounts
                };
            }

            if (order.Combos.Any())
            {
                // Each combo gets a new random id on every calculation, so ids differ between
                // calls for the same order.
                orderToCalculate.Combos = order.Combos.Select(combo => new Get.IikoTransportApiClient.DTOs.Request.Generals.Combo
                {
                    Id = Guid.NewGuid(),
                    Name = combo.Name,
                    Amount = combo.Amount,
                    Price = combo.Price,
                    SourceId = combo.SourceActionId,
                    ProgramId = combo.ProgramId,
                    SizeId = combo.Size?.Id
                }).ToList();
            }

            var dynamicDiscounts = new List<Get.IikoTransportApiClient.DTOs.Request.Generals.DynamicDiscount>();
            // The coupon number comes from the order's card info when present, otherwise null. The
            // dynamic discount list is sent empty.
            var request = new CalculateOrderRequest(OrganizationId, IIkoCard5Plugin.TerminalGroupId, orderToCalculate, null, null, dynamicDiscounts, order.IikoCard51Info?.Coupon?.Number, _logging);
            return _transportApiClient.CalculateOrder(request).Result;
        }

        /// <summary>
        /// Only product items and compound items are converted; other item kinds in the order are
        /// not sent. All products are added before all compounds, whatever their order in the
        /// ticket.
        /// </summary>
        private List<Item> BuildOrderItems(IOrder order)
        {
            var items = new List<Item>();
            var itemProducts = order.Items.OfType<IOrderProductItem>();
            foreach (var product in itemProducts)
            {
                // Assigned modifiers become nested entries, and a modifier with no group sends a
                // null group id.
                var modifiers = new List<Modifier>();

                foreach (var productModifier in product.AssignedModifiers)
                {
                    modifiers.Add(new Modifier 
                    { 
                        ProductId = productModifier.Product.Id,
                        Amount = productModifier.Amount,
                        Price = productModifier.Price,
                        ProductGroupId = productModifier.ProductGroup?.Id
                    });
                }

                var item = new Item
                {
                    ProductId = product.Product.Id,
                    Type = "Product",
                    Amount = product.Amount,
                    Price = product.Price,
                    Modifiers = modifiers,
                    ProductSizeId = product.Size?.Id
                };
                items.Add(item);
            }

            var itemCompounds = order.Items.OfType<IOrderCompoundItem>();
            foreach (var compound in itemCompounds)
            {
                var modifiers = new List<Modifier>();

                // For a compound, only its common modifiers are collected.
                foreach (var productModifier in compound.CommonModifiers)
                {
                    modifiers.Add(new Modifier
                    {
                        ProductId = productModifier.Product.Id,
                        Amount = productModifier.Amount,
                        Price = productModifier.Price,
                        ProductGroupId = productModifier.ProductGroup?.Id
                    });
                }

                // For a compound, the primary component's product id and price are sent, and the
                // amount is set on the compound itself.
                var primary = new Item
                {
                    ProductId = compound.PrimaryComponent.Product.Id,
                    Price = compound.PrimaryComponent.Price,
                };
                items.Add(new Item
                {
                    PrimaryComponent = primary,
                    Type = "Compound",
                    Amount = compound.Amount,
                    ProductSizeId = compound.Size?.Id,
                    CommonModifiers = modifiers
                });
            }

            return items;
        }

        public bool SendSms(string phone, string codeForSms)
        {
            try
            {
                // The SMS text template comes from settings.
                return _transportApiClient.SendSms(OrganizationId, phone, codeForSms, Settings.Default.SendCodeSmsMessageTemplate).Result;
            }
            catch (Exception)
            {
                // Any failure, whatever its cause, is reported as a negative SMS balance.
                throw new NegativeSmsBalanceException("Can't send sms, the sms balance is negative!");
            }
        }

        public bool CheckSmsSendingPossibility()
        {
            return _transportApiClient.CheckSmsSendingPossibility(OrganizationId).Result;
        }
        
        /// <summary>
        /// Calls the library's CreateCustomer and returns the id it gives back.
        /// </summary>
        public Guid? CreateOrUpdateCustomer(string name, string phone, string cardNumber = "")
        {
            try
            {
                return _transportApiClient.CreateCustomer(OrganizationId, name, phone, cardNumber).Result;
            }
            catch (Exception e)
            {
                // Any failure becomes an external-operation error with the create-client code and
                // a fixed message. The caught exception is not included.
                throw new ExternalOperationException((short)ExternalOperationErrorCode.CreateClientOperationFailed, new ArgumentNullException("Create client operation returned null."));
            }
        }

        public bool AddCardToCustomer(Guid customerId, string cardTrack, string cardNumber)
        {
            return _transportApiClient.AddCardToCustomer(OrganizationId, customerId, cardTrack, cardNumber).Result;
        }
        
        public CustomerInfoResponse GetCustomerInfo(string type, string identifier)
        {
            try
            {
                return _transportApiClient.GetCustomerInfo(OrganizationId, type, identifier, false).Result;
            }
            catch (Exception)
            {
                // Any lookup failure becomes the plugin's guest-identification exception.
                throw new Exceptions.IdentifyGuestExceptions();
            }
        }

        public CouponResponse GetCouponInfo(string number)
        {
            return _transportApiClient.GetCouponInfo(number, OrganizationId).Result;
        }

        /// <summary>
        /// When a hold comes back, its transaction id is cached with the local time, and
        /// CancelHoldMoney removes it again. A null response leaves the cache unchanged.
        /// </summary>
        public TransactionResponse HoldMoney(Guid customerId, Guid walletId, decimal sum, string comment = "")
        {
            var transaction = _transportApiClient.HoldMoney(OrganizationId, customerId, walletId, sum, comment, false).Result;
            if (transaction != null)
            {
                // .Value throws if the response carries no transaction id.
                IIkoCard5Plugin.HoldTransactionsCache.AddOrUpdate(transaction.TransactionId.Value, DateTime.Now);
            }
            return transaction;
        }

        public bool CancelHoldMoney(Guid transactionId)
        {
            var result = _transportApiClient.CancelHoldMoney(OrganizationId, transactionId, false).Result;
            if (result)
            {
                // The entry is removed only when the cancellation is confirmed, so a failed cancel
                // leaves it cached.
                IIkoCard5Plugin.HoldTransactionsCache.Remove(transactionId);
                PluginContext.Log.Info($"Removed transactionId {transactionId} from HoldTransactionsCache");
            }
            return result;       
        }

        public CreateOrderResponse CreateOrder(Order order, int? TimOut = null)
        {
            // The order is created on the configured terminal group. TimOut is passed to the
            // library unchanged.
            var orderInfo = _transportApiClient.CreateOrder(OrganizationId, IIkoCard5Plugin.TerminalGroupId, order, false, null, TimOut, false).Result;
            return orderInfo;
        }
        
        public string CheckRequestStatus(Guid correlationId)
        {
            var statusResponse = _transportApiClient.GetStatusOfCommand(OrganizationId, correlationId, false).Result;
            // Returns the command state as its enum name text for callers to compare.
            return statusResponse.StateStatusOfCommand.ToString();
        }

        public Guid? CloseOrder(Guid orderId, ChequeAdditionalInfo chequeAdditionalInfo = null)
        {
            var orderInfo = _transportApiClient.CloseOrder(OrganizationId, orderId, chequeAdditionalInfo, false).Result;
            // Returns the correlation id of the queued command, which can be polled with
            // CheckRequestStatus; the methods below do the same.
            return orderInfo.CorrelationId;
        }

        public Guid? InitOrderById(List<Guid> orderIds)
        {
            var result = _transportApiClient.InitOrdersByPosOrders(OrganizationId, IIkoCard5Plugin.TerminalGroupId, orderIds, false).Result;
            return result.CorrelationId;
        }

        public OrdersInfoResponse RetrieveOrdersByIDs(List<Guid> orderIds)
        {
            // Searches within the configured organization only.
            var ordersInfo = _transportApiClient.RetrieveOrdersByIds(new List<Guid>() { OrganizationId }, null, orderIds, null, null, false).Result;
            return ordersInfo;
        }

        public Guid? AddCustomerToOrder(Guid orderId, Guid customerId, string phone)
        {
            var orderInfo = _transportApiClient.AddCustomerToOrder(OrganizationId, orderId, customerId, phone, false).Result;
            return orderInfo.CorrelationId;
        }

        public Guid? ChangeTableOrdersPayments(Guid orderId, List<Payment> payments = null, List<Tip> tips = null)
        {
            var orderInfo = _transportApiClient.ChangeTableOrdersPayments(OrganizationId, orderId, payments, tips, false).Result;
            return orderInfo.CorrelationId;
        }

        public RetrieveOrdersByIDsResponse RetrieveDeliveryOrdersByIDs(List<Guid> orderIds)
        {
            var deliveryOrdersByIDs = _transportApiClient.RetrieveDeliveryOrdersByIDs(orderIds, OrganizationId, false).Result;
            return deliveryOrdersByIDs;
        }


        /// <summary>
        /// Only logs the value. The library client keeps the timeout it was given in the
        /// constructor.
        /// </summary>
        public void SetTimeOut()
        {
            PluginContext.Log.Info($"[TRANSPORT API CLIENT] Requests timeout changed to {_requestTimOut} ms");
        }

        public void Dispose()
        {
            _transportApiClient?.Dispose();
        }

        /// <summary>
        /// A server-unavailable error shows a resource message formatted with the event's
        /// arguments, and every other code shows the generic unknown-error text. The request
        /// timeout is passed along as the third argument.
        /// </summary>
        private void OnTransportError(object s, TransportErrorEventArgs e)
        {
            string message = string.Empty;
            if (e.Code == TransportErrorCode.ServerUnavailable)
            {
                message = String.Format(Resources.Transport_ServerUnavailable, e.Args);
            }
            else
            {
                message = Resources.UnknownError;
            }
            PluginContext.Operations.AddErrorMessage(message, "TransportApiClient", _requestTimOut);
        }
    }
}
