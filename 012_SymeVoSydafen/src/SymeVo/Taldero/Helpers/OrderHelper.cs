/*
 * Turns an incoming Sydafen order into a front order, either a hall order on a table or a delivery
 * order, and separately checks whether every ordered item can be sold at this terminal group. Both
 * creators check the customer's name and phone, look up the loyalty card through
 * SydafenPlugin.ApiClient, and get or create a client through ClientHelper. They then fill an edit
 * session through ProductHelper, submit it, and stamp the new order id in
 * OrderObserver.LastChanges. Discount and payment are then applied through DiscountHelper and
 * PaymentHelper. Failures are logged and shown as front error messages, and the creator returns
 * null or whatever order was already submitted.
 */
using SymeVo.Sydafen;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Helpers;
using SymeVo.Sydafen.Observers;
using SymeVo.Sydafen.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using System;
using System.Collections.Generic;
using System.Linq;
using RestoOrderType = Resto.Front.Api.Data.Organization.OrderServiceTypes;

namespace SymeVo.Taldero.Helpers
{
    /// <summary>
    /// Builds hall and delivery orders in the front from an incoming Sydafen order; both creators
    /// return null when required customer data is missing.
    /// </summary>
    internal static class OrderHelper
    {
        /// <summary>
        /// products and sydafenOrder are passed by ref so helpers can change them, and the same
        /// references are reused by the rounding retry.
        /// </summary>
        internal static IOrder CreateCommonOrder(IEditSession editSession, ref List<IProduct> products, ref SydafenOrder sydafenOrder, bool isRounding = false)
        {
            // Stays null until SubmitChanges succeeds. The rounding catch filter uses this to
            // retry only when nothing has been submitted, and the general catch returns it, so an
            // order whose later discount or payment step failed is still handed back.
            IOrder order = null;

            try
            {
                // Name is checked before phone, so an order missing both reports only the missing
                // name.
                if (string.IsNullOrEmpty(sydafenOrder.Customer.Name))
                {
                    PluginContext.Operations.AddErrorMessage($"Заказ Sydafen {sydafenOrder.IdServer} не будет создан, так как не указано имя клиента.",
                        SydafenPlugin.Sender);

                    return null;
                }

                if (string.IsNullOrEmpty(sydafenOrder.Customer.Phone))
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Заказ Sydafen {sydafenOrder.IdServer} не будет создан, так как не указан номер телефона клиента.",
                        SydafenPlugin.Sender);

                    return null;
                }

                string tableNum = sydafenOrder.TableId;

                #region Find table in section
                // The host group limits which sections are searched, and its DefaultTable is the
                // fallback when no table matches.
                ITerminalsGroup hostTerminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Host terminal group for table check: \"{hostTerminalGroup.Name}\"");
                    PluginContext.Log.Info($"TableId from Sydafen for search: {tableNum}");
                }
                // Only sections that have at least one table and belong to the host terminal group
                // take part in the search.
                List<IRestaurantSection> sections = PluginContext.Operations.GetRestaurantSections()
                    .Where(x => x.Tables.Any() && x.TerminalsGroup.Id == hostTerminalGroup.Id).ToList();
                ITable table = null;

                foreach (var section in sections)
                {
                    if (Settings.Default.FullLog)
                    {
                        // Builds a list of "Number: x, Name: y" strings purely for the log, so a
                        // maintainer can compare them with the TableId that was sent.
                        string tablesText = JsonConvert.SerializeObject(
                            section.Tables.Select(t => $"Number: {t.Number}, Name: {t.Name}"),
                            new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

                        PluginContext.Log.Info($"Checking table in section \"{section.Name}\"...");
                        PluginContext.Log.Info($"Tables in section: {tablesText}");
                    }

                    foreach (ITable t in section.Tables)
                    {
                        // Tables are matched by number as text, so "05" from Sydafen will not match
                        // table 5; inactive tables are skipped.
                        if (t.IsActive && t.Number.ToString().Equals(tableNum))
                        {
                            table = t;
                            // break leaves only the inner loop, so later sections are still
                            // scanned, and a matching table in a later section replaces one found
                            // earlier.
                            break;
                        }
                    }
                }

                if (table == null)
                {
                    // With no match, the order goes to the group's default table, yet the guest
                    // label below still shows the Sydafen table id.
                    table = hostTerminalGroup.DefaultTable;
                }
                #endregion

                // The user resolved from the plugin credentials becomes the order's creator here
                // and is also used for the delivery stub.
                IUser user = PluginContext.Operations.GetUser(SydafenPlugin.Credentials);

                IEnumerable<ITable> tables = new List<ITable> {table};

                INewOrderStub orderStub = editSession.CreateOrder(tables, user);

                // Picks the order type marked default for the hall (Common) service. Unlike the
                // delivery lookup, IsActive is not checked here.
                IOrderType orderType = PluginContext.Operations.GetOrderTypes().FirstOrDefault(o => o.OrderServiceType == RestoOrderType.Common && o.IsDefaultForServiceType);
                editSession.SetOrderType(orderType, orderStub);

                // For example, customer name "Client" and TableId "7" give the guest label "Client
                // (Стол №7)".
                INewOrderGuestItemStub newOrderGuest = editSession.AddOrderGuest(sydafenOrder.Customer.Name + " (Стол №" + tableNum + ")", orderStub);

                // The loyalty card is looked up only when the Sydafen customer has an id; without a
                // card the order is still created, but without external data.
                SydafenCardInfo cardInfo = sydafenOrder.Customer?.Id != null ? SydafenPlugin.ApiClient.GetUserCards(sydafenOrder.Customer.Phone) : null;

                // cardInfo is passed on to ClientHelper below even when it is null, so the client
                // can still be resolved without a card.
                if (cardInfo != null)
                {
                    // The external data links the order to the Sydafen id, card number and discount
                    // percent for later discount handling.
                    string sydafenDataJson = JsonConvert.SerializeObject(new OrderExternalData(sydafenOrder?.IdServer, cardInfo?.Number, (decimal)cardInfo.Loyalty.DiscountPercent, true));

                    // Attached to the stub inside the edit session, so it is stored with the order
                    // when the session is submitted.
                    editSession.AddOrderExternalData(SydafenPlugin.ExternalDataKey, sydafenDataJson, false, orderStub);
                }
                else
                {
                    PluginContext.Log.Warn("Unable to get or find guest in Sydafen.");
                }

                #region Client add to order

                PluginContext.Log.Info($"Try to get or create client.");
                // The client is resolved before anything is submitted, so a failure here aborts
                // with nothing created. It is attached only after submission, further down.
                IClient client = ClientHelper.GetClientForSydafenOrder(sydafenOrder, cardInfo);
                if (client == null)
                {
                    PluginContext.Log.Warn("Failed get or create client.");
                    PluginContext.Operations.AddErrorMessage($"Заказ от Sydafen не будет создан. Не удалось найти\\создать клиента в iiko.", SydafenPlugin.Sender);
                    return null;
                }

                #endregion

                // A false result throws, and since order is still null, the general catch returns
                // null. isRounding is passed through so the helper can adjust sums on the retry.
                if (!ProductHelper.AddProducts(ref sydafenOrder, ref products, editSession, orderStub, newOrderGuest, isRounding))
                    throw new Exception("Error added products to new common order from Sydafen.");

                // SubmitChanges commits the whole session, and Get maps the stub to the created
                // order. From this point order is non-null, so the rounding retry can no longer
                // fire.
                order = PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession).Get(orderStub);

                // Removing before adding keeps a single entry per order id, stamped with the
                // creation time.
                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);

                // Each helper gets the order freshly read by id, with the discount applied before
                // the payment. Their results are discarded, so a failed discount or payment does
                // not stop creation.
                _ = DiscountHelper.TryAddDiscount(ref sydafenOrder, PluginContext.Operations.GetOrderById(order.Id), isRounding);

                _ = PaymentHelper.TryAddPayment(ref sydafenOrder, PluginContext.Operations.GetOrderById(order.Id), isRounding);

                // The client is added to the saved order through a separate operation after
                // discount and payment.
                PluginContext.Operations.AddClientToOrder(SydafenPlugin.Credentials, order, client);
                PluginContext.Operations.AddNotificationMessage($"Создан новый заказ №{order.Number} на стол №{order.Tables.First().Number}.", SydafenPlugin.Sender);

                // Returns the order read again by id, so the caller sees the discount, payment and
                // client added after submission.
                return PluginContext.Operations.GetOrderById(order.Id);
            }
            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings") && !isRounding && order == null)
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", ex);

                // Currency-rounding failures are retried once in a fresh edit session with
                // isRounding set to true; the retry's own ArgumentOutOfRangeException falls to the
                // general catch, so the retry path is what ProductHelper, DiscountHelper and
                // PaymentHelper must make succeed.
                return CreateCommonOrder(PluginContext.Operations.CreateEditSession(), ref products, ref sydafenOrder, true);
            }
            catch (Exception ex)
            {
                // Reached for validation exceptions, thrown product errors, failures after
                // submission, and errors in the rounding retry itself.
                PluginContext.Log.Error($"Error create common order (idServer: {sydafenOrder.IdServer}).", ex);

                PluginContext.Operations.AddErrorMessage($"Не удалось создать заказ в зале от Sydafen!\n{ex.Message}", SydafenPlugin.Sender);

                // null when the failure came before SubmitChanges. Otherwise it is the submitted
                // order, without whatever step failed afterwards.
                return order;
            }
        }

        /// <summary>
        /// Creates a delivery order for the same Sydafen order. Unlike the hall path, a loyalty
        /// card is required, and the client is given to the stub directly instead of being added
        /// afterwards.
        /// </summary>
        internal static IOrder CreateDeliveryOrder(IEditSession editSession, ref List<IProduct> products, ref SydafenOrder sydafenOrder, bool isRounding = false)
        {
            IOrder order = null;

            try
            {
                if (string.IsNullOrEmpty(sydafenOrder.Customer.Name))
                {
                    PluginContext.Operations.AddErrorMessage($"Доставка Sydafen {sydafenOrder.IdServer} не будет создана, так как не указано имя клиента.",
                        SydafenPlugin.Sender);
                    return null;
                }

                if (string.IsNullOrEmpty(sydafenOrder.Customer.Phone))
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Доставка Sydafen {sydafenOrder.IdServer} не будет создана, так как не указан номер телефона клиента.",
                        SydafenPlugin.Sender);
                    return null;
                }

                IUser user = PluginContext.Operations.GetUser(SydafenPlugin.Credentials);

                // Unlike the hall order, the delivery order type must also be active.
                IOrderType orderType = PluginContext.Operations.GetOrderTypes()
                    .FirstOrDefault(t => t.IsActive && t.IsDefaultForServiceType && t.OrderServiceType == RestoOrderType.Delivery);

                DateTime currTime = DateTime.Now;
                // Falls back to 15 minutes when the settings or the duration are missing. For
                // example, a 30-minute duration at 12:00 gives least = 12:30.
                double duration = PluginContext.Operations.SymeVoDeliverySettings()?.SelfServiceDeliveryDuration?.TotalMinutes ?? 15;
                DateTime least = currTime.AddMinutes(duration);

                // For delivery the card is looked up by phone whatever the customer id, and a
                // missing card aborts the order.
                SydafenCardInfo cardInfo = SydafenPlugin.ApiClient.GetUserCards(sydafenOrder.Customer.Phone);

                if (cardInfo == null)
                {
                    PluginContext.Log.Error($"Customer not set in Sydafen order (id: {sydafenOrder.IdServer}). Delivery order will not be created.");
                    PluginContext.Operations.AddErrorMessage("Не найден, либо не указан гость в заказе от Sydafen. Доставка не будет создана.",
                        SydafenPlugin.Sender);
                    return null;
                }

                #region Create client

                PluginContext.Log.Info($"Try to get or create client.");

                IClient client = ClientHelper.GetClientForSydafenOrder(sydafenOrder, cardInfo);

                if (client == null)
                {
                    PluginContext.Log.Warn("Failed get or create client.");
                    PluginContext.Operations.AddErrorMessage("Не удалось добавить гостя в заказ от Sydafen. Доставка не будет создана.",
                        SydafenPlugin.Sender);
                    PluginContext.Log.Error($"Failed added client to iiko order by Sydafen order (id: {sydafenOrder.IdServer}). Delivery order will not be created.");
                    return null;
                }

                #endregion

                // The free-text Sydafen address is kept as additional info because the street is
                // always the default one.
                string comment = sydafenOrder.SydafenAddress != null && !string.IsNullOrEmpty(sydafenOrder.SydafenAddress.Address)
                    ? sydafenOrder.SydafenAddress.Address
                    : null;


                // The street comes from a substring search for
                // SydafenPlugin.DefaultDeliveryStreet. First() throws when nothing matches, which
                // lands in the general catch and returns null.
                IStreet defaultDeliveryStreet = PluginContext.Operations.SearchStreets(SydafenPlugin.DefaultDeliveryStreet,
                    Resto.Front.Api.Data.Search.SearchType.BySubString, Resto.Front.Api.Data.Search.StreetFields.Street).First();

                // Empty House or Flat becomes "1", so an address without a flat still gets Flat
                // "1". Other parts of the address stay null.
                AddressDto address = new AddressDto
                {
                    StreetId = defaultDeliveryStreet.Id,
                    House = string.IsNullOrEmpty(sydafenOrder.SydafenAddress?.House) ? "1" : sydafenOrder.SydafenAddress.House,
                    Building = null,
                    Doorphone = null,
                    Entrance = null,
                    Flat = string.IsNullOrEmpty(sydafenOrder.SydafenAddress?.Flat) ? "1" : sydafenOrder.SydafenAddress.Flat,
                    Floor = null,
                    AdditionalInfo = !string.IsNullOrEmpty(comment) ? comment : string.Empty
                };

                // currTime and least, computed above, are passed as the delivery's times, and the
                // client is bound to the stub here, so no later AddClientToOrder is needed.
                INewDeliveryOrderStub orderStub = editSession.CreateDeliveryOrder(null, currTime, sydafenOrder.Customer.Phone, address, least, orderType, client, user);

                INewOrderGuestItemStub newOrderGuest = editSession.AddOrderGuest(sydafenOrder.Customer?.Name ?? "Гость Sydafen", orderStub);

                if (!ProductHelper.AddProducts(ref sydafenOrder, ref products, editSession, orderStub, newOrderGuest, isRounding))
                    throw new Exception("Error added products to new delivery order from Sydafen.");

                // Here the external data is added after the products, and cardInfo is known to be
                // non-null, because the method returned earlier when it was missing.
                string sydafenDataJson = JsonConvert.SerializeObject(new OrderExternalData(sydafenOrder?.IdServer, cardInfo?.Number, (decimal)cardInfo.Loyalty.DiscountPercent, true));

                editSession.AddOrderExternalData(SydafenPlugin.ExternalDataKey, sydafenDataJson, false, orderStub);

                order = PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession).Get(orderStub);

                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);

                _ = DiscountHelper.TryAddDiscount(ref sydafenOrder, PluginContext.Operations.GetOrderById(order.Id), isRounding);

                _ = PaymentHelper.TryAddPayment(ref sydafenOrder, PluginContext.Operations.GetOrderById(order.Id), isRounding);

                PluginContext.Operations.AddNotificationMessage($"Создан новый заказ доставки от Sydafen. Номер заказа {order.Number}", SydafenPlugin.Sender);

                // Returns the object from SubmitChanges, not an order read again by id as the hall
                // path does, so discount and payment may not show in it.
                return order;
            }
            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings") && !isRounding && order == null)
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", ex);

                // Same one-way rounding retry as for hall orders, in a new edit session, only
                // while the delivery has not been submitted yet.
                return CreateDeliveryOrder(PluginContext.Operations.CreateEditSession(), ref products, ref sydafenOrder, true);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error create delivery order (idServer: {sydafenOrder.IdServer}).", ex);

                PluginContext.Operations.AddErrorMessage($"Не удалось создать доставку от Sydafen!\n{ex.Message}", SydafenPlugin.Sender);

                // null before submission, otherwise the submitted delivery.
                return order;
            }
        }

        /// <summary>
        /// Returns true only when every item passes all four checks. All stops at the first failing
        /// item, so only that item's reason is logged. An empty Items list yields true.
        /// </summary>
        internal static bool OrderCanBeCreate(SydafenOrder sydafenOrder)
        {
            try
            {
                bool result = sydafenOrder.Items.All(i =>
                {
                    // Check product id
                    if (!Guid.TryParse(i.ProductId, out Guid productIdGuid) || productIdGuid.Equals(Guid.Empty))
                    {
                        PluginContext.Log.Error("Invalid product id: " + i.ProductId);
                        return false;
                    }

                    IProduct product = PluginContext.Operations.TryGetProductById(productIdGuid);

                    // Check product isn't null
                    if (product == null)
                    {
                        PluginContext.Log.Error($"Product with id \"{productIdGuid}\" not found in iikoFront menu.");
                        return false;
                    }

                    // Check product isn't delete
                    if (!product.IsActive)
                    {
                        PluginContext.Log.Error(
                            $"Product \"{product.Name}\"({product.Id}) has been removed from the menu. Please restore the product to the server or remove it from the Sydafen order.");
                        return false;
                    }

                    // The host group and its sections are fetched again for each item inside the
                    // lambda.
                    ITerminalsGroup hostTerminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();

                    List<IRestaurantSection> terminalGroupSections =
                        PluginContext.Operations.GetTerminalsGroupRestaurantSections(hostTerminalsGroup).ToList() ?? new List<IRestaurantSection>();

                    List<IRestaurantSection> productSections = product.GetIncludedInMenuSections().ToList();

                    // Check product in list sections
                    if (!terminalGroupSections.Any(restSection => productSections.FirstOrDefault(s => s.Id == restSection.Id) != null ))
                    {
                        PluginContext.Log.Error(
                            $"Product \"{product.Name}\"({product.Id}) is not included in the menu for this point of sale.");
                        return false;
                    }

                    return true;
                });

                if (!result)
                {
                    PluginContext.Log.Error(
                        $"Sydafen order #{sydafenOrder.IdServer} can not be created. Remove products that are not available in iikoFront from the Sydafen order before creating the order in iikoFront.");
                }

                return result;
            }
            catch (Exception e)
            {
                // Any exception, such as a null Items list, is logged in full and treated as
                // "cannot be created".
                PluginContext.Log.Error($"{e}");
                return false;
            }
        }
    }
}
