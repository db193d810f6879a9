/*
 * Carries out the work behind the plugin's operator buttons. These buttons re-add a lost kiosk
 * payment to an order, force a plugin restart, reload the menu or settings, block or unblock
 * connected kiosk WebSocket clients, ask a kiosk to reopen its shift, and list kiosk orders for
 * refund notice. The class keeps no state of its own; it reads and writes shared statics on
 * FenvoDexPlugin (the payment and order caches and the connection manager) and WsHandler's
 * connected-client cache. The re-add and reload methods catch exceptions and log them instead of
 * throwing.
 */
namespace ObriRel.Front.Kiosk.Helpers;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Exceptions;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport;
using ObriRel.Front.Kiosk.Transport.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Helper class for part of necessary button processing logic
/// </summary>
internal class PluginButtonsHelper : IPluginButtonsHelper
{
    /// <summary>
    /// Processing "ReAddPayment" button interactions
    /// </summary>
    public bool TryReAddPaymentButtonProcessing(IOperationService operationService, IOrder order)
    {
        PluginContext.Log.Info("ReAddPayment button pressed.");

        try
        {
            // A payment is re-added only when one is cached for the order and no payment now on
            // the order has the cached PaymentId; otherwise the method returns false and changes
            // nothing.
            if (FenvoDexPlugin.KioskOrderPaymentsCache.TryGetById(order.Id, out KioskOrderPaymentsData kioskOrderPaymentData)
                && order.Payments.All(p => !p.Id.Equals(kioskOrderPaymentData.PaymentId)))
            {
                // The cached payment info travels with the new item as JSON custom data.
                var itemAdditionalData = new Resto.Front.Api.Data.Payments.ExternalPaymentItemAdditionalData
                {
                    CustomData = JsonConvert.SerializeObject(kioskOrderPaymentData.PaymentInfo)
                };

                // The cached sum is added as an external payment of the default payment type; the
                // casts on the null arguments only select the overload.
                var restoredPaymentItem = operationService.AddExternalPaymentItem(
                    kioskOrderPaymentData.Sum,
                    false,
                    itemAdditionalData,
                    (Resto.Front.Api.Data.Payments.OrganizationDetailsInfo)null,
                    FenvoDexPlugin.DefaultPayment,
                    order,
                    PluginContext.Operations.GetCredentials(),
                    (IOrderGuestItem)null);

                // Storing the new item's Id means a second press finds the payment on the order
                // and returns false.
                kioskOrderPaymentData.PaymentId = restoredPaymentItem.Id;
                FenvoDexPlugin.KioskOrderPaymentsCache.AddOrUpdate(order.Id, kioskOrderPaymentData);

                return true;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the cache or the API is logged and turns into a false result.
            PluginContext.Log.Error($"{ex}");
        }

        return false;
    }

    /// <summary>
    /// Restarts plugin button interactions (triggers throw of unexpected exception)
    /// </summary>
    public void RebootPluginButtonProcessing()
    {
        // Forcing collection and finalization can finalize the dropped task, which is when .NET
        // reports its exception as unobserved; if the task has not faulted yet, nothing is
        // reported at this point.
        CreateFaultyTaskForPluginReboot();

        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    /// <summary>
    /// Currently, one of the ways of plugin restart is to throw unexpected exception
    /// </summary>
    private void CreateFaultyTaskForPluginReboot()
    {
        // The returned Task is discarded so no code observes its exception; the async lambda
        // contains no await.
        Task.Run(async () =>
        {
            throw new PluginRebootException("Plugin requesting reboot from button, unhandled exception will be thrown!");
        });
    }

    /// <summary>
    /// Reloads the menu in operative mode
    /// </summary>
    public void ReloadMenuButtonProcessing()
    {
        try
        {
#pragma warning disable CS4014 // It is intended that this call will happen without waiting for it to end.
            // The call is not awaited, so the button returns at once; the catch below sees only
            // errors from scheduling the task, not errors raised inside UpdateMenu.
            Task.Run(() => MenuLoader.UpdateMenu("ReloadMenu button", false, false));
#pragma warning restore CS4014
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error("Caught Exception getting categories", ex);
            PluginContext.Operations.AddWarningMessage(Properties.Resources.MessageErrorOnRenewMenu, "FenvoDex");
        }
    }

    /// <summary>
    /// Reloads the settings in operative mode
    /// </summary>
    public void ReloadSettingsButtonProcessing()
    {
        try
        {
            GeneralSettingsLoader.LoadSettings();
            ConfigStorage.FillStorage();
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error("Caught Exception reloading settings", ex);
            PluginContext.Operations.AddWarningMessage(Properties.Resources.MessageErrorOnRenewMenu, "FenvoDex");
        }
    }

    /// <summary>
    /// Returns list of connected kiosk clients
    /// </summary>
    public List<KeyValuePair<Guid, ConnectedWsClientModel>> GetAllKiosksClients()
    {
        // The result is a new filtered list of Kiosk-type clients, so later changes to the cache
        // are not reflected in it.
        return WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly()
            .Where(kvp => kvp.Value.ClientType == WebSocketClientType.Kiosk)
            .ToList();
    }

    /// <summary>
    /// Returns kiosk client data by connection Id
    /// </summary>
    public KeyValuePair<Guid, ConnectedWsClientModel> FenvoDexsClient(Guid connectionId)
    {
        // An unknown connectionId still yields a pair with that key, but its Value is the default
        // for ConnectedWsClientModel, so callers need to check Value.
        return new KeyValuePair<Guid, ConnectedWsClientModel>(connectionId, WsHandler.ConnectedClientsCache.GetValueOrDefault(connectionId));
    }

    /// <summary>
    /// Closes kiosk cafe session and sends signal to reopen it
    /// </summary>
    public void SendReopenShiftSignal(Guid clientId)
    {
        // The kiosk is notified first; the cafe session is then marked Closed with "ReopenShift"
        // as the reason.
        FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(clientId, "ReopenShift", null);
        MenuChangeNotifier.ChangeCafeSessionState(CafeSessionState.Closed, "ReopenShift");
    }

    /// <summary>
    /// Gets available orders for notifing users about cancel
    /// </summary>
    public List<(Guid, string)> GetOrders(bool isForRepeatedRefund = true)
    {
        var ordersForRefund = new List<(Guid, string)>();

        var orders = PluginContext.Operations.GetOrders(true, false);

        // For repeated refunds the first fetch is filtered to Deleted orders; otherwise that fetch
        // is discarded and a second call with false as its first argument is filtered to Closed
        // orders.
        if (isForRepeatedRefund)
        {
            orders = [.. orders.Where(x => x.Status == OrderStatus.Deleted)];
        }
        else
        {
            orders = [.. PluginContext.Operations.GetOrders(false, false).Where(x => x.Status == OrderStatus.Closed)];
        }

        // Only orders known to KioskOrderCache remain, so orders not placed through a kiosk never
        // appear.
        orders = orders.Where(x => FenvoDexPlugin.KioskOrderCache.Keys.Contains(x.Id)).ToList();

        foreach (var order in orders)
        {
            // Orders already flagged NotifyForRefund are skipped; each remaining order is labelled
            // as the localized Order resource, then " #", then its number, for example number 15
            // gives "<Order text> #15".
            if (FenvoDexPlugin.KioskOrderCache.TryGetById(order.Id, out var cachedOrder) && !cachedOrder.NotifyForRefund)
            {
                ordersForRefund.Add((order.Id, $"{Properties.Resources.Order} #{order.Number}"));
            }
        }

        return ordersForRefund;
    }

    /// <summary>
    /// Disables kiosk client in operative mode
    /// </summary>
    public void DisableKiosk(KeyValuePair<Guid, ConnectedWsClientModel> chosenClient)
    {
        // The flag is set on the local client model before the kiosk is sent "BlockTerminal".
        chosenClient.Value.SetIsDisable(true);

        FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(chosenClient.Key, "BlockTerminal", null);
    }

    /// <summary>
    /// Enables kiosk client in operative mode
    /// </summary>
    public void EnableKiosk(KeyValuePair<Guid, ConnectedWsClientModel> chosenClient)
    {
        chosenClient.Value.SetIsDisable(false);

        FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(chosenClient.Key, "UnblockTerminal", null);
    }
}
