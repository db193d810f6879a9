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
		/// Read once per service instance from the host delivery settings, as a whole number of
		/// minutes.
		/// </summary>
		private readonly double _selfServiceDurationPerMinutes = PluginContext.Operations.GetHostDeliverySettings()
			.DefaultSelfServiceDeliveryDuration.TotalMinutes;


		/// <summary>
		/// Clamps the configured maximum order-number length: 0 stays 0, 1 becomes 2, and any value
		/// of 2 or more is kept, e.g. 1 -&gt; 2, 6 -&gt; 6.
		/// </summary>
		private static readonly uint _maxOrderNumberLength = (uint) (Properties.Settings.Default.MaxOrderNumberLength == 0U ? 0 : Properties.Settings.Default.MaxOrderNumberLength < 2 ? 2 : Properties.Settings.Default.MaxOrderNumberLength);


		/// <summary>
		/// Adds one simple modifier under the dish. Modifiers common to the product or its template
		/// go on the compound item, while splittable template modifiers go on the primary
		/// component. Anything not found in either list is only logged.
		/// </summary>
		private void FillOrderItemsSimpleModifier (NewOrderRequestProductModifier modifier, IProduct product,
			IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
			IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound, Guid? sizeId)
		{
			var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
			var price = GetModifierPrice(modifier.ProductId, sizeId);
			// Starts from the product's own modifiers for the price category. The template's
			// common modifiers are appended to these, so both sources are matched.
			var commonModifiers = product.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).ToList();
			var splitModifiers = new List<ISimpleModifier>();
			// The product is dereferenced here before the null check below, so that check never
			// protects this access.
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

			// The common list is checked before the split list, so a modifier present in both is
			// added to the compound item.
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
				PluginContext.Log.Info(
					$"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
			}
		}

		/// <summary>
		/// Group counterpart of the simple-modifier method. A match is any item inside a group
		/// modifier, and the modifier's parent group is passed so the host can place it in its
		/// group.
		/// </summary>
		private void FillOrderItemsGroupModifier (NewOrderRequestGroupModifier modifier, IProduct product,
			IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
			IOrderStub orderStub,
			IOrderCompoundItemStub cookingItemCompound, Guid? sizeId)
		{
			 var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
			var commonModifiers = product.GetGroupModifiers(FenvoDexPlugin.PriceCategory).ToList();
			var splitModifiers = new List<IGroupModifier>();
			var price = GetModifierPrice(modifier.ProductId, sizeId);

			if (product.Template != null)
			{
				var commonTemplateModifiers =
					PluginContext.Operations.GetCommonGroupModifiers(product.Template, FenvoDexPlugin.PriceCategory);
				commonModifiers.AddRange(commonTemplateModifiers);
				var splitTemplateModifiers =
					PluginContext.Operations.GetSplittableGroupModifiers(product.Template, FenvoDexPlugin.PriceCategory);
				splitModifiers.AddRange(splitTemplateModifiers);
			}

			// Common group modifiers win over splittable ones when a product appears in both.
			if (product != null && primaryComponent != null && modifierProduct != null &&
			    commonModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
			{
				PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");
				session.AddOrderModifierItem(modifier.Amount, modifierProduct,
					modifierProduct.TryGetParent(), orderStub, cookingItemCompound, null, price);
			}
			else if (product != null && primaryComponent != null && modifierProduct != null &&
			         splitModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
			{
				PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");
				session.AddOrderModifierItem(modifier.Amount, modifierProduct,
					modifierProduct.TryGetParent(), orderStub, primaryComponent, null, price);
			}
			else
			{
				PluginContext.Log.Info(
					$"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
			}
		}

		/// <summary>
		/// Builds a GTIN list for every marked product in the order and stores it as external data
		/// under a fixed key. Any failure is logged as a warning and never reaches the caller, so
		/// the order itself is unaffected.
		/// </summary>
		private void AddMarkingCodesExternalData (IOrder order)
		{
			try
			{
				if (!Properties.Settings.Default.UseExternalMarkingPlugin)
				{
					PluginContext.Log.Info($"Marking plugin is disabled, external data will not be added to order id: {order.Id} number: {order.Number}");
					return;
				}

				// Order items are matched to marked products by parsing the stored product id as a
				// Guid. Entries whose id does not parse are ignored.
				var markedItems = order.Items.OfType<IOrderProductItem>().Where(i =>
					ExternalDataOperationService.MarkedProducts.Any(p =>
						Guid.TryParse(p.ProductId, out var productId) && productId.Equals(i.Product.Id))).ToList();
				PluginContext.Log.Info($"Marked product from order {order.Id} count {markedItems.Count}");
				var gtins = new List<Item>();
				foreach (var markedOrderProductItem in markedItems)
				{
					// Takes the first matching marked-product entry, so if the same product is
					// listed twice, the GTIN of the earlier entry is used.
					var externalFiscalData = ExternalDataOperationService.MarkedProducts.FirstOrDefault(p =>
						Guid.TryParse(p.ProductId, out var productId) && productId.Equals(markedOrderProductItem.Product.Id));
					PluginContext.Log.Info($"Added new Item with product id: {markedOrderProductItem.Product.Id} gtin {externalFiscalData.FicscalTags.Gtin.Value}");
					// A product that appears in several order items produces one entry per item,
					// each with the same GTIN.
					gtins.Add(new Item(markedOrderProductItem.Product.Id.ToString(), externalFiscalData.FicscalTags.Gtin.Value));
				}

				// External data is written even when no item is marked, in which case the list is
				// empty.
				var items = new ExternalDataGtins(gtins);
				PluginContext.Log.Info($"Added external data to order:");
				PluginContext.Log.Info(JsonConvert.SerializeObject(items));
				// The last argument passes the credentials required for this editing operation.
				PluginContext.Operations.AddOrderExternalData("CommonMarkAlcoholMarkingPlugin", JsonConvert.SerializeObject(items), false, order, OperationServiceExtensions.GetCredentials(PluginContext.Operations));
			}
			catch (Exception e)
			{
				PluginContext.Log.Warn($"Exception in AddMarkingCodesExternalData: {e}");
			}
		}

		/// <summary>
		/// Serialized by Newtonsoft.Json as an object whose Items property holds entries with
		/// ProductId and Gtin properties.
		/// </summary>
		private class ExternalDataGtins
		{
			public ExternalDataGtins(List<Item> type)
			{
				Items = type;
			}
			
			public List<Item> Items { get; set; }
		}
		private class Item
		{
			public Item(string productId, string gtin)
			{
				ProductId = productId;
				Gtin = gtin;
			}
			
			public string ProductId { get; set; }
			public string Gtin { get; set; }
		}

		/// <summary>
		/// Amount is an integer in the JSON payload, so fractional sums cannot be carried.
		/// </summary>
		public class Payment
		{
			[JsonProperty("key")]
			public string Key { get; set; }
			[JsonProperty("amount")]
			public int Amount { get; set; }
		}

		internal class PymentsInfo
		{
			internal int Sum { get; set; }
			internal IPaymentItemAdditionalData AdditionalData { get; set; }
			internal IPaymentType PaymentType { get; set; }
		}

		internal class KioskStubOrder
		{
			internal INewOrderStub orderStub { get; set; }
			internal INewDeliveryOrderStub deliveryOrderStub { get; set; }
			internal INewOrderGuestItemStub orderGuestItemStub { get; set; }
		}

		internal class KioskTables
		{
			internal ITable insideTable { get; set; }
			internal ITable takeawayTable { get; set; }
		}

		internal class KioskOrderTypes
		{
			internal IOrderType insideOrderType { get; set; }
			internal IOrderType takeawayOrderType { get; set; }
		}
	}
}
