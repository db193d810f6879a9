/*
 * Reacts to newly created orders whose origin is eMenu: it reads the guest phone stored in the
 * order's external data, looks the customer up through BravaTecApiClient and binds a matching
 * front client to the order. OnOrderCreated filters orders and normalises the phone, then
 * CheckinBlueWalletGuest does the work. It checks out any guest already recorded under the
 * Capillary key, finds or creates the client, and attaches it to the order. It then stores the
 * customer and wallet JSON as external data and shows a notification with the active wallet
 * balance. The order is reloaded before each change so every call sees the result of the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Plugins.BravaTec.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Get.Plugins.BravaTec.Helpers
{
    /// <summary>
    /// Класс обработки заказов, пришедших из eMenu
    /// </summary>
    public class EMenuOrderHandler
    {
        /// <summary>
        /// Источник заказов от eMenu 
        /// </summary>
        public const string EMenuOrderOriginName = "eMenu";

        /// <summary>
        /// Ключ внешних данных в заказах от eMenu, содержащий телефонный номер привязанного к заказу клиента
        /// </summary>
        private const string EMenuExternalDataKey = "eMenuGuestPhoneNumber";

        /// <summary>
        /// Обработчик окончательного добавления заказа в систему
        /// </summary>
        /// <param name="order">Добавленный заказ</param>
        public static void OnOrderCreated(IOrder order)
        {
            // Every exception below is caught and logged here, so this handler never throws back
            // into order creation.
            try
            {
                // The origin match ignores case, so "EMENU" and "eMenu" both pass; any other
                // origin, including null, exits here.
                if (!string.Equals(order.OriginName, EMenuOrderOriginName, StringComparison.OrdinalIgnoreCase))
                    return;

                PluginContext.Log.Info("Starting to handle order from eMenu...");
                // Null or empty when the order carries no phone, in which case nothing further
                // happens.
                var phone = order.TryGetOrderExternalDataByKey(EMenuExternalDataKey);
                if (!string.IsNullOrEmpty(phone))
                {
                    // Removes every plus sign, e.g. "+15550100" becomes "15550100"; this form is
                    // what both the customer lookup and the balance request receive.
                    var trimmedPhone = phone.Replace("+", "");
                    PluginContext.Log.Info("Phone number found " + trimmedPhone + ", trying to checkin...");
                    CheckinBlueWalletGuest(order, trimmedPhone);
                }
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error("Got exception in OnOrderCreated", exception);
            }
        }

        /// <summary>
        /// Попытаться привязать заказ к карте BW
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="phone">Телефонный номер</param>
        private static void CheckinBlueWalletGuest(IOrder order, string phone)
        {
            // Получаем информацию о клиенте
            var capillaryCustomer =
                BravaTecApiClient.GetCustomerInfo(phone, SearchClientTypes.MobileNumber, order.Number);

            // A null result means no customer was found for the phone, and the order is left
            // untouched.
            if (capillaryCustomer != null)
            {
                // Если клиент уже привязан к заказу, производим отвязывание
                var capillaryExternalDataItem = PluginContext.Operations.TryGetOrderExternalDataByKey(order,
                    "Capillary");

                // A non-empty value means a guest was bound earlier, so that guest is checked out
                // before the new one is added.
                if (!string.IsNullOrEmpty(capillaryExternalDataItem))
                {
                    BravaTecHandler.CheckOutGuest(capillaryExternalDataItem, order.Id,
                        PluginContext.Operations);
                }

                // Ищем клиента кассы по телефонному номеру (или создаем его при необходимости)
                var client = PluginContext.Operations.TryGetClientByPhone(capillaryCustomer.ContactNumber, BravaTecHandler.Credentials);

                // No front client has this phone yet, so one is created and then filled in.
                if (client == null)
                {
                    // The stored phone gets a leading plus, while the lookups before and after use
                    // ContactNumber as it is.
                    var phoneDto = new PhoneDto
                    {
                        PhoneValue = "+" + capillaryCustomer.ContactNumber,
                        IsMain = true
                    };
                    // A fresh Guid identifies the new client; only the first name is set at
                    // creation, and the date argument is the current local time.
                    client = PluginContext.Operations.CreateClient(Guid.NewGuid(), capillaryCustomer.CustomerFirstName,
                        new List<PhoneDto> {phoneDto}, null, DateTime.Now, BravaTecHandler.Credentials);

                    // Добавляем информацию о электронной почте и о фамилии клиента
                    PluginContext.Operations.ChangeClientEmails(new List<EmailDto> {new EmailDto
                    {
                        EmailValue = capillaryCustomer.EmailId,
                        IsMain = true
                    }}, client, BravaTecHandler.Credentials);

                    // The surname is set in a separate call because creation takes only the first
                    // name.
                    PluginContext.Operations.ChangeClientSurname(capillaryCustomer.CustomerLastName, client,
                        BravaTecHandler.Credentials);
                    // Looked up again so the client passed to AddClientToOrder reflects the email
                    // and surname changes.
                    client = PluginContext.Operations.TryGetClientByPhone(capillaryCustomer.ContactNumber, BravaTecHandler.Credentials);
                }

                // Привязываем клиента к заказу
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.AddClientToOrder(order, client, BravaTecHandler.Credentials);

                // Reloaded after the client is added so the external data write targets the
                // updated order.
                order = PluginContext.Operations.GetOrderById(order.Id);
                // Stores the whole customer record as JSON under the Capillary key; a later
                // check-in on this order reads that key to check this guest out first.
                PluginContext.Operations.TryWriteExternalData(order, JsonConvert.SerializeObject(capillaryCustomer),
                    "Capillary", false, BravaTecHandler.Credentials);

                // Запрашиваем остаток денежных средств на карте клиента
                var ewi = BravaTecApiClient.GetCustomerBlueWalletBalance(phone, order.Number);
                // Picks the first wallet whose status upper-cases to ACTIVE; balance is null, and
                // prints as empty text, when Wallets is null or no wallet is active.
                var balance = ewi.Wallets?.FirstOrDefault(x => x.WalletStatus.ToUpper() == "ACTIVE")?.WalletBalance;

                order = PluginContext.Operations.GetOrderById(order.Id);
                // Keeps the full wallet response as JSON under BlueWallet_Wallets on the order.
                PluginContext.Operations.AddOrderExternalData("BlueWallet_Wallets", new ExternalDataItem(JsonConvert.SerializeObject(ewi), false), order, BravaTecHandler.Credentials);
                // The popup shows the guest's full name and the balance in the plugin currency,
                // and closes after PopUpTimeout seconds.
                PluginContext.Operations.AddNotificationMessage($"Guest added. {capillaryCustomer.CustomerFullName}. Blue Wallet {balance} {BravaTecPlugin.CurrencyCode}",
                    "Marks & Spencer", TimeSpan.FromSeconds(BravaTecPlugin.PopUpTimeout));
                PluginContext.Log.Info($"Guest {capillaryCustomer.CustomerFullName} successfully bound to order {order.Number} (BW balance = {balance} {BravaTecPlugin.CurrencyCode})");
            }
        }
    }
}
