/*
 * Hooks into cash register cheque printing to replace marked product lines before a bill is
 * printed. BeforeDoCheckAction first checks the setting and, when it is off, the order's
 * kioskOrderKey external data. It then finds sales whose product appears in the plugin's shared
 * MarkedProducts list, rebuilds each one with ChequeTaskHelper.ConstructChequeSale and returns the
 * edited list. All other hooks are empty.
 */
using Get.KioskData.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Serialization;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.Kiosk
{
	public class MarkedProductChequeTaskProcessor : IChequeTaskProcessor
	{
		public bool IsPrimary => true;

		public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
		{
			try
			{
				// With the setting off, an order without kioskOrderKey external data gets null
				// back and its sales are left untouched.
				if (!Properties.Settings.Default.UseChequeTaskProcessorForAllOrders)
				{
					// The cast assumes a BillTask; any other task type throws
					// InvalidCastException, which the catch logs and rethrows.
					var guidOrderId = ((BillTask)chequeTask).OrderId;

					var operationResult = PluginContext.Operations.GetOrderById(guidOrderId);
					var order = operationResult;

					var kioskOrderId = order.TryGetOrderExternalDataByKey("kioskOrderKey");

					if (string.IsNullOrEmpty(kioskOrderId))
					{
						return null;
					}
				}

				var sales = ((BillTask)chequeTask).Sales;
				var result = new BeforeDoCheckActionResult();

				// Each MarkedProducts ProductId is parsed as a Guid for every sale, so an
				// unparsable id throws FormatException. ToList takes a snapshot, so the loop below
				// can remove from and add to sales without breaking the enumeration.
				var markedProducts = ((BillTask)chequeTask).Sales.Where(i => 
					FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts.Select(m => Guid.Parse(m.ProductId)).Any(id => i.ProductId.Equals(id))).ToList();

				foreach (var markedProduct in markedProducts)
				{
					// When one product has several entries, the first one is used.
					var markedInfoForCurrentChequeSale = FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts
						.FirstOrDefault(m => Guid.Parse(m.ProductId).Equals(markedProduct.ProductId));

					var newChequeSale = ChequeTaskHelper.ConstructChequeSale(markedProduct, markedInfoForCurrentChequeSale);
					// sales is the task's own Sales collection, so it is edited in place; each
					// replaced line moves to the end of the list.
					sales.Remove(markedProduct);
					sales.Add(newChequeSale);
				}

				result.Sales = sales;

				PluginContext.Log.Info("New cheque sales(after editing):");
				PluginContext.Log.Info(JsonConvert.SerializeObject(result.Sales));

				return result;
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error("Got exception in BeforeDoCheckAction", ex);
				throw;
			}
		}

		/// <summary>
		/// The hooks from here to the end of the class do nothing.
		/// </summary>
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
}
