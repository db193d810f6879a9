/*
 * Adds kiosk service actions to the POS front-end plugin menu, plus a payment-screen button that
 * restores a kiosk payment after it is removed from an order. The constructor registers both
 * buttons and a payment-screen notification, keeping their disposables on a stack that Dispose
 * releases. The menu callback builds a caption-to-action table, shows it as a chooser and runs the
 * picked action with the same view manager and printer tuple. The payment-screen notification and
 * the re-add button share the static kiosk payment cache: the notification enables the button, and
 * the button's callback re-adds the payment and disables it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk
{
	public class PluginButtons : IPluginButtons, IDisposable
	{
		/// <summary>
		/// Supplies the backup-menu action and may change the action table through
		/// UpdateDeleteBackupButtonState before the chooser is shown.
		/// </summary>
		private readonly IBackupMenuButtonService _backupMenuButtonService;
		/// <summary>
		/// Vector path data passed as imagePathData for the re-add payment button icon.
		/// </summary>
		private const string _iconMoney =
			"M5.5 5c-.655 0-.66 1.01 0 1h22c.286 0 .5.214.5.5v13c0 .66 1 .66 1 0v-13c0-.822-.678-1.5-1.5-1.5h-22zm-2 2c-.654 0-.654 1 0 1h22c.286 0 .5.214.5.5v13c0 .665 1.01.66 1 0v-13c0-.822-.678-1.5-1.5-1.5h-22zm-2 2C.678 9 0 9.678 0 10.5v12c0 .822.678 1.5 1.5 1.5h22c.822 0 1.5-.678 1.5-1.5v-12c0-.822-.678-1.5-1.5-1.5h-22zm0 1h22c.286 0 .5.214.5.5v12c0 .286-.214.5-.5.5h-22c-.286 0-.5-.214-.5-.5v-12c0-.286.214-.5.5-.5zm1 1c-.276 0-.5.224-.5.5v2c0 .672 1 .656 1 0V12h1.5c.672 0 .656-1 0-1h-2zm10 0C9.468 11 7 13.468 7 16.5S9.468 22 12.5 22s5.5-2.468 5.5-5.5-2.468-5.5-5.5-5.5zm8 0c-.656 0-.672 1 0 1H22v1.5c0 .656 1 .672 1 0v-2c0-.276-.224-.5-.5-.5h-2zm-8 1c2.49 0 4.5 2.01 4.5 4.5S14.99 21 12.5 21 8 18.99 8 16.5s2.01-4.5 4.5-4.5zm0 1c-.277 0-.5.223-.5.5v.594c-.578.21-1 .76-1 1.406 0 .82.68 1.5 1.5 1.5.28 0 .5.212.5.5 0 .288-.22.5-.5.5h-1c-.338-.005-.5.248-.5.5s.162.505.5.5h.5v.5c0 .277.223.5.5.5s.5-.223.5-.5v-.594c.578-.21 1-.76 1-1.406 0-.82-.68-1.5-1.5-1.5-.28 0-.5-.212-.5-.5 0-.288.22-.5.5-.5h1c.338.005.5-.248.5-.5s-.162-.505-.5-.5H13v-.5c0-.277-.223-.5-.5-.5zm-10 6.002c-.25-.002-.5.162-.5.498v2c0 .276.224.5.5.5h2c.656 0 .672-1 0-1H3v-1.5c0-.328-.25-.496-.5-.498zm20 0c-.25.002-.5.17-.5.498V21h-1.5c-.672 0-.656 1 0 1h2c.276 0 .5-.224.5-.5v-2c0-.336-.25-.5-.5-.498z";
		/// <summary>
		/// Item1 is the button id used to toggle the button's enabled state, and Item2 removes the
		/// button when disposed.
		/// </summary>
		private readonly ValueTuple<Guid, IDisposable> _readdPaymentButton;
		private readonly ILog _logger;
		private readonly IOrdersWithPaymentErrors _ordersWithPaymentErrorsService;
		/// <summary>
		/// Every registration is pushed here so Dispose can release it.
		/// </summary>
		private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

		public PluginButtons(IBackupMenuButtonService backupMenuButtonService,
			ILog logger,
			IOrdersWithPaymentErrors ordersWithPaymentErrorsService)
		{
			_backupMenuButtonService = backupMenuButtonService;
			_logger = logger;
			_ordersWithPaymentErrorsService = ordersWithPaymentErrorsService;

			// Registers the top-level plugins-menu entry that opens the kiosk actions chooser.
			_subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(
				Resources.MainButton,
				ShowKioskActionsMenu));

			// Neither pinned last nor sorted with other buttons. The button is turned on and off
			// only through UpdatePaymentScreenButtonState.
			_readdPaymentButton = PluginContext.Operations.AddButtonToPaymentScreen(
				Resources.ReAddPayment,
				showInOperationLastButton: false,
				sortWithOtherButtons: false,
				callback: ReAddPayment,
				imagePathData: _iconMoney);

			_subscriptions.Push(PluginContext.Notifications.PaymentScreenUpdated.Subscribe(PaymentScreenUpdated));
			// Pushed last, so Dispose removes the payment button first, then the notification,
			// then the menu button.
			_subscriptions.Push(_readdPaymentButton.Item2);
		}

		private void ShowKioskActionsMenu(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			// The captions are dictionary keys, so two resources with equal text would make this
			// initializer throw ArgumentException.
			var buttonsNamesWithCallbacks = new Dictionary<string, Action<ValueTuple<IViewManager, IReceiptPrinter>>>
			{
				{ Resources.RenewSSTMenuButton, ReloadMenu },
				{ Resources.RenewSSTSettingsButton, ReloadSettings },
				{ Resources.RepoenSSTShiftButton, ReopenShift },
				{ Resources.RepeatRefundSSTButton, RepeatRefund },
				{ Resources.ErrorPaymentOrdersButtonCaption, PaymentErrorOrdersButtonCallback },
				{ Resources.ServiceModeButton, ServiceMode },
				{ Resources.SelectBackupMenuButtonTitle, _backupMenuButtonService.OnSelectBackupMenuCallback }
			};

			_backupMenuButtonService.UpdateDeleteBackupButtonState(buttonsNamesWithCallbacks);

			// The key list is taken after the backup service's update, so the chosen index maps
			// back to the same caption that was shown.
			var buttonsList = buttonsNamesWithCallbacks.Keys.ToList();

			var choice = tuple.Item1.ShowChooserPopup(
				Resources.MainButton,
				buttonsList,
				-1,
				ButtonWidth.SmallDouble);

			// -1 means the chooser was closed without a pick.
			if (choice == -1)
			{
				return;
			}

			buttonsNamesWithCallbacks[buttonsList[choice]].Invoke(tuple);
		}

		private void PaymentScreenUpdated(ValueTuple<IPaymentScreenUpdatedContext, IViewManager> tuple)
		{
			// The button is enabled only when the cache holds data for this order and none of the
			// order's current payments has the cached PaymentId. This handler never disables the
			// button.
			if (FenvoDexPlugin.KioskOrderPaymentsCache.TryGetById(
					tuple.Item1.OrderId,
					out var kioskOrderPaymentData)
				&& tuple.Item1.Payments.All(p => !p.Id.Equals(kioskOrderPaymentData.PaymentId)))
			{
				PluginContext.Operations.UpdatePaymentScreenButtonState(
					_readdPaymentButton.Item1,
					isEnabled: true);
			}
		}

		private void ReAddPayment(ValueTuple<IOrder, IOperationService, IViewManager, (Guid PaymentItemId, string Name, bool IsExternalPayment, string ExternalId)> tuple)
		{
			PluginContext.Log.Info($"{nameof(ReAddPayment)} button pressed.");
			try
			{
				// Кэш оплат содержит только ожидающие подтверждения оплаты,
				// поэтому нужно удостовериться, что удаленная оплата -
				// именно та, для которой найдены данные в кэше.
				if (FenvoDexPlugin.KioskOrderPaymentsCache.TryGetById(
						tuple.Item1.Id,
						out var kioskOrderPaymentData)
					&& tuple.Item1.Payments.All(p => !p.Id.Equals(kioskOrderPaymentData.PaymentId)))
				{
					// The cached PaymentInfo travels as JSON in CustomData, so the new payment
					// item carries the same details as the removed one.
					var paymentItemData = new ExternalPaymentItemAdditionalData()
					{
						CustomData = JsonConvert.SerializeObject(kioskOrderPaymentData.PaymentInfo)
					};

					// Re-adds the cached sum as an external payment item of the default payment
					// type, using the plugin's credentials.
					var paymentItem = tuple.Item2.AddExternalPaymentItem(
						kioskOrderPaymentData.Sum,
						false,
						paymentItemData,
						null,
						FenvoDexPlugin.DefaultPayment,
						tuple.Item1,
						OperationServiceExtensions.GetCredentials(PluginContext.Operations));

					// Stores the new item's id so that later checks find this payment on the order
					// and no longer offer the button.
					kioskOrderPaymentData.PaymentId = paymentItem.Id;
					FenvoDexPlugin.KioskOrderPaymentsCache.AddOrUpdate(tuple.Item1.Id, kioskOrderPaymentData);
					PluginContext.Operations.UpdatePaymentScreenButtonState(
						_readdPaymentButton.Item1,
						isEnabled: false);
				}
			}
			catch (Exception e)
			{
				// Failures are only logged; the cache and button state stay as they were.
				PluginContext.Log.Error($"{e}");
			}
		}

		private void ServiceMode(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			PluginContext.Log.Info($"{nameof(ServiceMode)} button pressed.");
			try
			{
				// Only kiosk clients are offered, in the order the connected-clients cache returns
				// them, so the index from the chooser maps straight into this list.
				var clientsList = WebSocketServer.ConnectedClientsCache
					.GetAllItemsAsReadonly()
					.Where(kvp => kvp.Value.ClientType == WebSocketClientType.Kiosk)
					.ToList();

				// Each caption shows the kiosk name and its state, for example "Kiosk 1 [Active]".
				var choice = tuple.Item1.ShowChooserPopup(
					caption: Resources.ServiceMode,
					buttonsNames: clientsList.Select(
							kvp => kvp.Value.KioskName + " [" + (kvp.Value.IsDisabled ? Resources.Disabled : Resources.Active) + "]")
						.ToList());
				if (choice == -1)
				{
					return;
				}
				var client = clientsList[choice];
				PluginContext.Log.Info(
					$"Chosen client name: {client.Value.KioskName} id: {client.Value.KioskId}' current state is '{(client.Value.IsDisabled ? Resources.Disabled : Resources.Active)}'");
				// The action always flips the current state, and it runs only after an OK/Cancel
				// confirmation.
				if (!client.Value.IsDisabled)
				{
					if (tuple.Item1.ShowOkCancelPopup(
						caption: Resources.ServiceMode,
						message: string.Format(Resources.ChangeState, client.Value.KioskName, Resources.Disabled)))
					{
						// The local flag is set before the kiosk is told, so the next service-mode
						// list shows the new state.
						client.Value.SetIsDisable(true);
						WebSocketServer.NotifyClient(client.Key, "BlockTerminal");
						tuple.Item1.ShowOkPopup(
							caption: Resources.ServiceMode,
							message: Resources.CommandSet);
					}
				}
				else
				{
					if (tuple.Item1.ShowOkCancelPopup(
						caption: Resources.ServiceMode,
						message: string.Format(Resources.ChangeState, client.Value.KioskName, Resources.Active)))
					{
						client.Value.SetIsDisable(false);
						WebSocketServer.NotifyClient(client.Key, "UnblockTerminal");
						tuple.Item1.ShowOkPopup(
							caption: Resources.ServiceMode,
							message: Resources.CommandSet);
					}
				}
			}
			catch (Exception e)
			{
				PluginContext.Log.Error($"{e}");
			}
		}

		private void RepeatRefund(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			_logger.Info($"{nameof(RepeatRefund)} button pressed.");
			try
			{
				// Holds the chooser captions. Later the chosen caption is matched back to an order
				// by its number.
				var ordersList = new List<string>();

				// Candidates are deleted regular orders plus cancelled delivery orders.
				var orders = PluginContext.Operations.GetOrders(false, false)
					.Where(x => x.Status == OrderStatus.Deleted)
					.ToList();
				orders.AddRange(PluginContext.Operations.GetDeliveryOrders(false)
					.Where(x => x.DeliveryStatus == DeliveryStatus.Cancelled)
					.ToList());
				// Keeps only orders that are in the kiosk order cache.
				orders = orders.Where(x => FenvoDexPlugin.KioskOrderCache.Keys.Contains(x.Id)).ToList();
				foreach (var order in orders)
				{
					// Only orders whose cached entry has NotifyForRefund false are listed.
					if (FenvoDexPlugin.KioskOrderCache.TryGetById(order.Id, out var kioskCloudOrder) &&
						!kioskCloudOrder.NotifyForRefund)
					{
						ordersList.Add($"{Resources.Order} #{order.Number}");
					}
				}
				if (ordersList.Count > 0)
				{
					var choose = tuple.Item1.ShowChooserPopup(Resources.SelectOrder, ordersList);
					if (choose == -1)
					{
						return;
					}
					PluginContext.Log.Info($"Chosen index {choose}");
					// Finds the order from its caption: "Order #42" split on '#' gives "42", which
					// is compared with each order's Number as text. The order is then passed to
					// OrdersObserver.OrderDeleted, which starts the refund again.
					OrdersObserver.OrderDeleted(orders.First(x => x.Number.ToString() == ordersList[choose].Split('#').Last()));
				}
				else
				{
					PluginContext.Log.Info($"No orders to repeat refund");
					tuple.Item1.ShowErrorPopup(Resources.NoOrdersToRefund);
				}
			}
			catch (Exception e)
			{
				PluginContext.Log.Error($"{e}");
			}
		}

		private void PaymentErrorOrdersButtonCallback(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			PluginContext.Log.Info($"{nameof(PaymentErrorOrdersButtonCallback)} button pressed.");
			// Handles orders with payment errors without notifying the kiosk.
			_ordersWithPaymentErrorsService.HandlePaymentErrorOrders(tuple, isNotifyKiosk: false);
		}

		private void ReopenShift(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			try
			{
				// Reopening is offered only when every cafe session is open. Otherwise the
				// operator gets an error message.
				if (PluginContext.Operations.IsAllCafeSessionsOpen())
				{
					var clientsList = WebSocketServer.ConnectedClientsCache
						.GetAllItemsAsReadonly()
						.Where(kvp => kvp.Value.ClientType == WebSocketClientType.Kiosk)
						.ToList();

					// The full kiosk list is logged as JSON at warning level so the reopen request
					// can be traced.
					PluginContext.Log.Warn(
						$"Button [{nameof(ReopenShift)}] pressed. Terminals: {JsonConvert.SerializeObject(clientsList)}");

					var choice = tuple.Item1.ShowChooserPopup(
						Resources.ChooseTerminals,
						clientsList.Select(kvp => kvp.Value.KioskName).ToList());
					if (choice == -1)
					{
						return;
					}
					// Sends the command to the chosen kiosk and then reports the cafe session as
					// opened under this action's name.
					WebSocketServer.NotifyClient(clientsList[choice].Key, "ReopenShift");
					MenuChangeNotifier.ChangeCafeSessionState(CafeSessionState.Opened, nameof(ReopenShift));
				}
				else
				{
					PluginContext.Log.Warn("All cafe sessions closed");
					PluginContext.Operations.AddErrorMessage(Resources.ClosedCafeSession,
						"FenvoDex");
				}
			}
			catch (Exception e)
			{
				PluginContext.Log.Error($"{e}");
			}
		}

		private void ReloadMenu(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			try
			{
				// The menu update runs on a thread-pool task that is not awaited, so the button
				// returns at once.
				Task.Run(() => MenuLoader.UpdateMenu("ReloadMenu button", false));
			}
			catch (Exception exception)
			{
				PluginContext.Log.Error($"Caught Exception getting categories", exception);
				PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu, "FenvoDex");
			}
		}

		private void ReloadSettings(ValueTuple<IViewManager, IReceiptPrinter> tuple)
		{
			try
			{
				// Settings load first, then ConfigStorage is filled from them.
				GeneralSettingsLoader.LoadSettings();
				ConfigStorage.FillStorage();
			}
			catch (Exception exception)
			{
				PluginContext.Log.Error($"Caught Exception reloading settings", exception);
				// A failure here shows the same warning resource as a failed menu renewal.
				PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu, "FenvoDex");
			}
		}

		public void Dispose()
		{
			// Stack enumeration runs from the last push to the first, so registrations are
			// released in reverse order.
			foreach (var subscription in _subscriptions)
			{
				subscription.Dispose();
			}
		}
	}
}
