/*
 * Rewrites the sale lines of a cheque before it is printed so that products listed in the marking
 * service's MarkedProducts carry their marking data. All the other fiscal hooks do nothing.
 * BeforeDoCheckAction first decides whether the order qualifies: unless the global setting extends
 * processing to all orders, only orders that hold a "kioskOrderKey" external data entry are
 * edited. Matching sale lines are replaced in the Sales list by lines built through
 * ChequeTaskHelper.ConstructChequeSale, and that list is returned as the edited result.
 */
namespace ObriRel.Front.Kiosk.Handlers;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class MarkedProductChequeTaskProcessor
: IChequeTaskProcessor
{
    public bool IsPrimary => true;

    public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
    {
        try
        {
            // When the setting is on, the order lookup and key check are skipped entirely, so
            // every cheque goes through the marking pass.
            if (!FenvoDexPlugin.GlobalSettings.Get(s => s.UseChequeTaskProcessorForAllOrders))
            {
                var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
                if (order is null)
                {
                    PluginContext.Log.Error($"Order with id {chequeTask.OrderId} is null, not found");
                    // A null result hands back no edited data; an order without the kiosk key
                    // below gets the same result.
                    return null;
                }

                var orderKey = order.TryGetOrderExternalDataByKey("kioskOrderKey");
                if (string.IsNullOrEmpty(orderKey))
                    return null;
            }

            // The loop below removes from and adds to this list, so it enumerates a ToList
            // snapshot of the matching lines instead of the live collection.
            var sales = chequeTask.Sales;
            var editedData = new BeforeDoCheckActionResult();
            var usedMarkings = new List<ExternalFiscalData>();

            // Each marking entry's ProductId is parsed with Guid.Parse for every sale line; a
            // malformed id throws FormatException, which the catch logs and rethrows.
            foreach (var markedProduct in chequeTask.Sales.Where(i => FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.Select(m => Guid.Parse(m.ProductId)).Any(id => i.ProductId.Equals(id))).ToList())
            {
                // When one product Id matches several marking entries, each sale line takes the next
                // entry not yet used; once all are used, the first entry is used again.
                var externalData = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.FirstOrDefault(m => Guid.Parse(m.ProductId).Equals(markedProduct.ProductId) && !usedMarkings.Any(u => ReferenceEquals(u, m)))
                    ?? FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.FirstOrDefault(m => Guid.Parse(m.ProductId).Equals(markedProduct.ProductId));
                // The check above uses ReferenceEquals, so two entries with equal contents still
                // count as two separate uses.
                usedMarkings.Add(externalData);

                var editedSale = ChequeTaskHelper.ConstructChequeSale(markedProduct, externalData);

                // The edited line is appended at the end, so marked products move behind the
                // others: [A marked, B] becomes [B, A edited].
                sales.Remove(markedProduct);
                sales.Add(editedSale);
            }
            editedData.Sales = sales;

            PluginContext.Log.Info("New cheque sales(after editing):");
            PluginContext.Log.Info(JsonConvert.SerializeObject(editedData.Sales));

            return editedData;
        }
        catch (Exception ex) 
        {
            PluginContext.Log.Error($"Got exception in BeforeDoCheckAction", ex);
            // The bare throw keeps the original stack trace, so the caller sees the failure itself
            // rather than a null result.
            throw;
        }
        
    }

    public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
    {
    }

    public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
    {
    }
    
    public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
    {
    }

    public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
    {
    }
    
    public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
    {
    }

    public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
    {
    }

    public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
    {
    }

    public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
    {
    }

    public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
    {
    }

    public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
    {
    }

    public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
    {
    }
}
