/*
 * Adds one requested modifier to an order being edited in a Front API edit session, choosing where
 * in the compound item it attaches. Modifiers found among the product's simple modifiers or its
 * template's common modifiers go on the compound cooking item; the template's splittable modifiers
 * go on the primary component. A modifier matching neither is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using static ObriRel.Front.Kiosk.FenvoDexPlugin;

namespace ObriRel.Front.Kiosk.Transport.Services
{
	public partial class OrderService : JsonRpcService, IOrderService
	{
		/// <summary>
		/// Default self-service delivery duration in minutes, read from the host delivery settings
		/// once, when the service is created.
		/// </summary>
		private readonly double _selfServiceDurationPerMinutes = PluginContext.Operations.GetHostDeliverySettings()
			.DefaultSelfServiceDeliveryDuration.TotalMinutes;




		private void FillOrderItemsSimpleModifier (NewOrderRequestProductModifier modifier, IProduct product,
			IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
			IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound, Guid? sizeId)
		{
			var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
			// The price is looked up for the requested size; a null sizeId is passed through
			// unchanged.
			var price = GetModifierPrice(modifier.ProductId, sizeId);
			var commonModifiers = product.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).ToList();
			var splitModifiers = new List<ISimpleModifier>();
			// Without a template, only the product's own simple modifiers can match, and the
			// splittable list stays empty.
			if (product.Template != null)
			{
				var commonTemplateModifiers =
					PluginContext.Operations.GetCommonSimpleModifiers(product.Template,
						FenvoDexPlugin.PriceCategory);
				commonModifiers.AddRange(commonTemplateModifiers);
				var splitTemplateModifiers =
					PluginContext.Operations.GetSplittableSimpleModifiers(product.Template,
						FenvoDexPlugin.PriceCategory);
				splitModifiers.AddRange(splitTemplateModifiers);
			}

			// Common modifiers are checked first, so a modifier listed both as common and
			// splittable attaches to the compound item.
			if (product != null && primaryComponent != null && modifierProduct != null &&
			    commonModifiers.Any(m => m.Product.Id == modifierProduct.Id))
			{
				PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");
				session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, cookingItemCompound,
					null, price);
			}
			else if (product != null && primaryComponent != null && modifierProduct != null &&
			         splitModifiers.Any(m => m.Product.Id == modifierProduct.Id))
			{
				PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");
				session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, primaryComponent,
					null, price);
			}
			else
			{
				// No item is added to the session in this branch; only the log entry is written.
				PluginContext.Log.Info(
					$"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
			}
		}



		/// <summary>
		/// Holds the sum, payment type and additional data for one payment.
		/// </summary>
		internal class PymentsInfo
		{
			internal int Sum { get; set; }
			internal IPaymentItemAdditionalData AdditionalData { get; set; }
			internal IPaymentType PaymentType { get; set; }
		}

	}
}
