/*
 * Actions behind plugin buttons: re-add a payment to an order, reboot the plugin, and reload the
 * menu and settings. It also lists kiosk clients, sends a reopen-shift signal, lists orders for
 * selection and enables or disables a kiosk.
 */
using ObriRel.Front.Kiosk.Transport.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IPluginButtonsHelper
{
    public bool TryReAddPaymentButtonProcessing(IOperationService operationService, IOrder? order);

    public void RebootPluginButtonProcessing();

    public void ReloadMenuButtonProcessing();

    public void ReloadSettingsButtonProcessing();

    public List<KeyValuePair<Guid, ConnectedWsClientModel>> GetAllKiosksClients();

    public KeyValuePair<Guid, ConnectedWsClientModel> FenvoDexsClient(Guid connectionId);

    public void SendReopenShiftSignal(Guid clientId);

    /// <summary>
    /// Returns id and display-text pairs; by default the flag selects orders for a repeated refund.
    /// </summary>
    public List<(Guid Id, string Display)> GetOrders(bool isForRepeatedRefund = true);

    /// <summary>
    /// Enable and Disable take a pair as returned by GetAllKiosksClients or FenvoDexsClient.
    /// </summary>
    public void DisableKiosk(KeyValuePair<Guid, ConnectedWsClientModel> chosenClient);

    public void EnableKiosk(KeyValuePair<Guid, ConnectedWsClientModel> chosenClient);
}
