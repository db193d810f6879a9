using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using ObriRel.Front.Kiosk.PaymentController;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Get.Component.KioskExternalOperations;
using System.Xml.Linq;
using ObriRel.Front.Kiosk.Models;
using Get.KioskData.TransactionController.Complete;
using Get.KioskData.TransactionController;
using Get.KioskData.TransactionController.Molpay;
using Get.KioskData.Payments.TinkoffAcquiring;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using Get.KioskData.EventType;
using System.IO.Pipes;
using Order = AustinHarris.JsonRpc.Order;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.PaymentController.Molpay;
using Get.KioskData.Payments.Sbp;

namespace ObriRel.Front.Kiosk.Transport.Services
{
	/// <summary>
	/// <see cref="IOrderService"/>
	/// </summary>
	public partial class OrderService : JsonRpcService, IOrderService
	{

		#region Constants

		private const string BasketContent = "basketContent";
		private const string AutoAddingDishes = "autoAddingDishes";

		#endregion
		

		/// <summary>
		/// Проверить и добавить блюда с измененным размером
		/// </summary>
		/// <param name="basketContent"></param>
		/// <param name="deletedDishesWithChangedSize"></param>
		/// <returns></returns>
		private static List<NewOrderRequestDish> CheckAndAddCreatedDishesWithChangedSize(BasketContent basketContent, List<IOrderRootItem> deletedDishesWithChangedSize)
		{
			// This is the counterpart of CheckAndAddDishesWithChangedSize. It returns the basket
			// lines that replace the items found there.
			var createdDishes = new List<NewOrderRequestDish>();

			foreach (var requestDish in basketContent.Dishes)
			{
				// A basket line is treated as the re-created form of a resized item when its
				// RemoteItemId points at one of the deleted items.
				if (requestDish.RemoteItemId != null && deletedDishesWithChangedSize.Any(d => d.Id == requestDish.RemoteItemId))
					createdDishes.Add(requestDish);
			}
			PluginContext.Log.Info("Created dishes with changed size:");
			PluginContext.Log.Info(JsonConvert.SerializeObject(createdDishes));
			return createdDishes;
		}

		/// <summary>
		/// Проверить и добавить блюда с измененным размером
		/// </summary>
		/// <param name="basketContent"></param>
		/// <param name="productItems"></param>
		/// <param name="deletedDishes"></param>
		/// <returns></returns>
		private static List<IOrderRootItem> CheckAndAddDishesWithChangedSize(BasketContent basketContent, 
			List<IOrderRootItem> productItems, List<IOrderRootItem> deletedDishes)
		{
			var dishes = new List<IOrderRootItem>();
			foreach (var item in productItems)
			{
				if (item is IOrderProductItem product && (product.Size != null))
				{
					// Only editable basket lines are matched, and only the first line with the
					// same base product is compared. Several lines of one product with different
					// sizes are judged by that first line alone.
					var basketDish = basketContent.Dishes.Where(d => !d.Readonly)
                        									.FirstOrDefault(d => d.BaseItemId == product.Product.Id);
					// A basket dish without a size, or with the same size, means nothing changed.
					// A missing basket dish also lands here, so removed products are not reported
					// as resized.
					if (basketDish?.Size == null || basketDish.Size == product.Size.Id) 
						continue;
					
					dishes.Add(product);
					continue;
				}

				if (!(item is IOrderCompoundItem comboDish) || comboDish.Size == null) 
					continue;
				
				// Unlike the product branch above, compound items are matched against read-only
				// basket lines too.
				var addedDish = basketContent.Dishes.FirstOrDefault(d => d.BaseItemId == comboDish.Product.Id);
				if (addedDish?.Size == null || addedDish.Size.Value == comboDish.Size.Id) 
					continue;
				
				dishes.Add(comboDish);
			}
			PluginContext.Log.Info("Deleted dishes with changed size:");
			PluginContext.Log.Info(JsonConvert.SerializeObject(dishes.Select(d => new {d.Id})));
			// Dishes already in the deleted list are dropped here, so the same order item is not
			// handled twice by both removal paths.
			dishes = dishes.Where(d => deletedDishes.All(i => d.Id != i.Id)).ToList();

			return dishes;
		}

		/// <summary>
		/// Add automatic dishes if current configuration not disabled
		/// </summary>
		/// <param name="items"></param>
		/// <param name="orderId"></param>
		/// <param name="inside">True if order in Inside section</param>
		/// <param name="autoAddingDishes"></param>
		private void AddingAnAutomaticDishes(List<NewOrderRequestDish> items, Guid orderId, bool inside, Dictionary<int, Guid> autoAddingDishes)
		{
			// When no rules are configured, the dictionary and the order are left untouched.
			var baseAutoAddingDishes = FenvoDexPlugin.GeneralSettings.AutoAddingDishes;
			if (baseAutoAddingDishes == null || baseAutoAddingDishes.Count == 0)
			{
				PluginContext.Log.Info($"Automatic dishes not added, automatic adding dishes" +
				                       $" list count is 0");
				return;
			}

			var dishes = PluginContext.Operations.GetActiveProducts();

			foreach (var autoAddingDish in baseAutoAddingDishes)
			{
				// A rule applies only to orders in the same section, Inside or not, as the order
				// itself.
				if (!autoAddingDish.Inside.Equals(inside))
				{
					continue;
				}

				// Only active products can be added. Inactive or hidden ones are logged and
				// skipped.
				var product = dishes.FirstOrDefault(
					x => x.Id == autoAddingDish.AddingDishId);
				try
				{
					if (product == null)
					{
						PluginContext.Log.Warn($"Cannot added dish \"{PluginContext.Operations.GetProductById(autoAddingDish.AddingDishId).Name}\" ({autoAddingDish.AddingDishId}): dish is not active or invisible.");
						continue;
					}

					switch (autoAddingDish.Type)
					{
						case AutoAddingDishTypes.Additional:
							// An Additional dish is added once per rule and never changed
							// afterwards. Its key in the dictionary stops it being added again on
							// later basket changes.
							if (!autoAddingDishes.ContainsKey(autoAddingDish.Id)) // Additional must be only one
							{
								var idAdd = AddAutoAddingDish(orderId, product, autoAddingDish.AddingDishSizeId,
									autoAddingDish.Amount, autoAddingDish.Type);
								autoAddingDishes.Add(autoAddingDish.Id, idAdd);
							}
							break;
						case AutoAddingDishTypes.Cascade:
							#region Cascade

							// Cascade collects every basket dish whose size matches the rule: the
							// exact DishSizeId when one is set, otherwise any size in the rule's
							// scale. Each match is paired with a flag that is true when the dish
							// is sold by weight or has a fractional amount.
							var cascadeDish = items
								.Where(x => x.Size.HasValue)
								.Where(
									i => (autoAddingDish.DishSizeId.HasValue &&
									      i.Size.Value.Equals(autoAddingDish.DishSizeId)) ||
									     (!autoAddingDish.DishSizeId.HasValue &&
									      MenuLoader.ScalesSizes[autoAddingDish.ScaleId.Value]
										      .Any(s => s.Equals(i.Size.Value))))
								.Select(x => (x, MenuLoader.WeightProductSizes.ContainsKey(x.BaseItemId) ||
								                 (x.Amount - (int)x.Amount != 0m))).ToList();

							if (!cascadeDish.Any())
							{
								if (autoAddingDishes.ContainsKey(autoAddingDish.Id))
								{
									var itemToDeleteId = autoAddingDishes[autoAddingDish.Id];
									// A stored empty id marks a rule whose dish was not tracked as
									// a real order item, so there is nothing to delete or edit.
									if (itemToDeleteId == Guid.Empty)
										continue;

									// Необходимо проверить напечатанна ли позиция на кухне аля FilterOrderPrintedItems()
									var order = PluginContext.Operations.GetOrderById(orderId);
									var item = order.Items.FirstOrDefault(x => x.Id == itemToDeleteId);
									PluginContext.Log.Info($"Delete AutoAddingDish: {(item as IOrderProductItem).Product.Name} ({item.Id})");
									// Если удаляемое блюдо уже было напечатанно, то удаляем его
									// без списания.
									if (item.PrintTime != null)
									{
										var removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
										PluginContext.Operations.DeletePrintedOrderItems(
											"Order changed from kiosk",
											WriteoffOptions.WithoutWriteoff(removalType),
											order, // Order
											new List<IOrderRootItem>() {item}, // OrderItemsForRemoval
											PluginContext.Operations.GetCredentials());
									}
									else
									{
										PluginContext.Operations.DeleteOrderItem(order, item,
											PluginContext.Operations.GetCredentials());
									}
									// The key is removed only after a successful delete, so a
									// failed delete leaves the mapping for the next attempt.
									autoAddingDishes.Remove(autoAddingDish.Id);
								}
							}
							else
							{
								if (!cascadeDish.Any()) continue;

								if (autoAddingDishes.TryGetValue(autoAddingDish.Id, out var itemToCheckId))
								{
									if (itemToCheckId == Guid.Empty)
										continue;

									var order = PluginContext.Operations.GetOrderById(orderId);
									var itemToEdit = order.Items.FirstOrDefault(
										x => x.Id == itemToCheckId);

									// Если есть для каждого взвесного блюда, то увеличиваем количество для каждого взвесного блюда
									var itemEditAmount = autoAddingDish.ForEveryDish.Value
										? autoAddingDish.Amount * (cascadeDish.Where(x => !x.Item2).Sum(x => x.x.Amount) +
										                           cascadeDish.Where(x => x.Item2).Count())
										: autoAddingDish.Amount * cascadeDish.Count;
									// The amount is changed only when it differs, which avoids an
									// empty or needless edit of the order.
									if ((itemToEdit as IOrderProductItem).Amount != itemEditAmount)
										PluginContext.Operations.ChangeOrderCookingItemAmount(itemEditAmount,
											itemToEdit as IOrderCookingItem,
											order, PluginContext.Operations.GetCredentials());
								}
								else
								{
									// Если есть для каждого взвесного блюда, то увеличиваем количество для каждого взвесного блюда.
									var amountToEdit = autoAddingDish.ForEveryDish.Value
										? autoAddingDish.Amount * (cascadeDish.Where(x => !x.Item2).Sum(x => x.x.Amount) +
										                           cascadeDish.Where(x => x.Item2).Count())
										: autoAddingDish.Amount * cascadeDish.Count;
									var idToAdd = AddAutoAddingDish(
										orderId,
										product,
										autoAddingDish.AddingDishSizeId,
										amountToEdit,
										autoAddingDish.Type);
									autoAddingDishes.Add(autoAddingDish.Id, idToAdd);
								}
							}

							break;

						#endregion

						case AutoAddingDishTypes.Binding:
							#region Binding

							{
								// A Binding rule follows one basket dish, matched by product and,
								// if DishSizeId is set, also by size. Only the first match is
								// used.
								var cascadeDish = autoAddingDish.DishSizeId == null
									? items.FirstOrDefault(
										x => x.BaseItemId == autoAddingDish.DishId)
									: items.FirstOrDefault(
										x => x.BaseItemId == autoAddingDish.DishId &&
											 x.Size.HasValue && x.Size.Value.Equals(autoAddingDish.DishSizeId));

								// The bound dish has left the basket, so its automatic dish is
								// removed the same way as in Cascade.
								if (cascadeDish == null && autoAddingDishes.ContainsKey(autoAddingDish.Id))
								{
									var itemToDeleteId = autoAddingDishes[autoAddingDish.Id];
									if (itemToDeleteId == Guid.Empty)
										continue;

									// Необходимо проверить напечатанна ли позиция на кухне аля FilterOrderPrintedItems()
									var order = PluginContext.Operations.GetOrderById(orderId);
									var item = order.Items.FirstOrDefault(x => x.Id == itemToDeleteId);
									PluginContext.Log.Info($"Delete AutoAddingDish: {(item as IOrderProductItem).Product.Name} ({item.Id})");
									// Если удаляемое блюдо уже было напечатанно, то удаляем его
									// без списания.
									if (item.PrintTime != null)
									{
										var removalType = PluginContext.Operations.GetActiveRemovalTypes().First(x => x.WriteoffType == WriteoffType.None);
										PluginContext.Operations.DeletePrintedOrderItems(
											"Order changed from kiosk",
											WriteoffOptions.WithoutWriteoff(removalType),
											order, // Order
											new List<IOrderRootItem>() {item}, // OrderItemsForRemoval
											PluginContext.Operations.GetCredentials());
									}
									else
									{
										PluginContext.Operations.DeleteOrderItem(order, item,
											PluginContext.Operations.GetCredentials());
									}
									autoAddingDishes.Remove(autoAddingDish.Id);
									continue;
								}

								if (cascadeDish == null) continue;

								if (autoAddingDishes.TryGetValue(autoAddingDish.Id, out var itemToUpdateId))
								{
									if (itemToUpdateId == Guid.Empty)
										continue;

									// Если блюдо было добавлено, то обновим количество
									var order = PluginContext.Operations.GetOrderById(orderId);
									var itemToEdit = order.Items.FirstOrDefault(
										x => x.Id == itemToUpdateId);

									// With ForEveryDish the automatic amount grows with the bound
									// dish's amount. Example: rule amount 2 and dish amount 3
									// gives 6. Otherwise it stays at the rule amount.
									var amountToEdit = autoAddingDish.ForEveryDish.Value
										? autoAddingDish.Amount * cascadeDish.Amount
										: autoAddingDish.Amount;
									if ((itemToEdit as IOrderProductItem).Amount != amountToEdit)
										PluginContext.Operations.ChangeOrderCookingItemAmount(amountToEdit,
											itemToEdit as IOrderCookingItem, order,
											PluginContext.Operations.GetCredentials());
								}
								else
								{
									// Если блюдо ещё не было добавлено, то добавим с указанным размером.
									// Если есть для каждого блюда, то умножим количество на количество блюда.
									var amountToEdit = autoAddingDish.ForEveryDish.Value
										? autoAddingDish.Amount * cascadeDish.Amount
										: autoAddingDish.Amount;

									var idToAdd = AddAutoAddingDish(
										orderId,
										product,
										autoAddingDish.AddingDishSizeId,
										amountToEdit,
										autoAddingDish.Type);
									autoAddingDishes.Add(autoAddingDish.Id, idToAdd);
								}
							}

							break;

						#endregion

						default:
							PluginContext.Log.Warn($"Cannot add autoAddingDish, type \"{autoAddingDish.Type}\" is not supported.");
							break;
					}
				}
				catch (Exception e)
				{
					// Errors are caught per rule, so one failing rule does not stop the others. An
					// "Edit session is empty." error is not logged.
					if (!e.Message.Contains($"Edit session is empty."))
						PluginContext.Log.Warn($"Cannot added dish \"{product?.Name}\" ({autoAddingDish.AddingDishId}): {JsonConvert.SerializeObject(e)}");
				}
			}
		}
	}
}
