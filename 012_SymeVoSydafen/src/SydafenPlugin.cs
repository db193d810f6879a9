/*
 * Hosts the plugin's startup and shutdown. The constructor hooks global exception logging and runs
 * Start, which registers buttons and notification subscriptions and then validates the pin,
 * cash-desk role, discount, payment types and settings in that order. A failure inside Start is
 * logged, shown to the cashier and ends with PluginContext.Shutdown. Each subscription and helper
 * object is collected in _disposableList, and Dispose walks that list. Credentials, isMainCashDesk
 * and the three payment types are filled during startup and exposed as public static shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using SymeVo.Sydafen.Api;
using SymeVo.Sydafen.DB;
using SymeVo.Sydafen.Handlers;
using SymeVo.Sydafen.Helpers;
using SymeVo.Sydafen.Observers;
using SymeVo.Sydafen.Processors;
using SymeVo.Sydafen.Properties;
using SymeVo.Sydafen.Timers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace SymeVo.Sydafen
{
	/// <summary>
	/// Sydafen API plugin
	/// </summary>
	[PluginLicenseModuleId(21016318)]
	public class SydafenPlugin : IFrontPlugin
	{
		/// <summary>
		/// One API client created when the type is first used, so every caller shares the same
		/// instance.
		/// </summary>
		public static readonly SydafenApiClient ApiClient = new SydafenApiClient();

		/// <summary>
		/// Holds the subscriptions, registrations and objects that must be released; Start,
		/// CheckMainCash and SendStopListAndProducts add to it, and Dispose disposes each entry.
		/// </summary>
		private readonly List<IDisposable> _disposableList = new List<IDisposable>();
		/// <summary>
		/// Replaced on each cafe session opening, together with the timer below, and kept in
		/// _disposableList while current.
		/// </summary>
		private StopListObserver _stopList;
		/// <summary>
		/// The same processor instance is used to query active payment types and, on the main desk,
		/// is registered as the payment system.
		/// </summary>
		private readonly PaymentProcessor _paymentProcessor = new PaymentProcessor();
		private SydafenTimer _SydafenTimer;
		/// <summary>
		/// Set by CheckMainCash; when true, this terminal has registered the payment system.
		/// </summary>
		public static bool isMainCashDesk;
		/// <summary>
		/// Filled by CheckPin and stays null until that call succeeds.
		/// </summary>
		public static ICredentials Credentials;
		/// <summary>
		/// Resolved by CheckPayments from the configured ids; startup aborts if any of these three
		/// stays null.
		/// </summary>
		public static IPaymentType SydafenPayment;
		public static IPaymentType SydafenLoyaltyPayment;
		public static IPaymentType SydafenExternalBonusPayment;

		public static string Sender => "Sydafen Plugin";
		public static string ExternalDataKey => "Sydafen card_number";
		public static string DefaultDeliveryStreet => "----------";

		[UsedImplicitly]
		public SydafenPlugin()
		{
			// Attached before Start, so exceptions from tasks or threads started during startup
			// are logged as well.
			AppDomain.CurrentDomain.UnhandledException += UnhandledException;
			TaskScheduler.UnobservedTaskException += UnobservedTaskException;
			// Start catches every exception itself, so errors inside it do not make the
			// constructor throw.
			Start();
		}

		private void Start()
		{
			try
			{
				// Each returned handle goes into _disposableList so the button or subscription is
				// released on Dispose.
				_disposableList.Add(PluginContext.Operations.AddButtonToOrderEditScreen("Sydafen",
					SydafenLoyaltyHandler.CheckinButtonPressed));

				_disposableList.Add(PluginContext.Notifications.BeforeOrderBill.Subscribe(
					SydafenLoyaltyHandler.BeforeOrderBill));

				_disposableList.Add(PluginContext.Notifications.OrderChanged.Subscribe(new OrderObserver()));

				_disposableList.Add(PluginContext.Notifications.ServiceChequePrinted.Subscribe(
					SydafenOrderHandler.CheckStatusfAfterServicePrint));

				// Each session opening rebuilds the stop list observer and timer; the tuple
				// overload below adapts the notification payload.
				_disposableList.Add(PluginContext.Notifications.CafeSessionOpening.Subscribe(
					SendStopListAndProducts));

				_disposableList.Add(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(
					SydafenOrderHandler.CheckBillOrder));

				_disposableList.Add(PluginContext.Operations.AddButtonToPluginsMenu(Sender + ": Получить обновления по заказам",
					SydafenTimer.ManualCheckUpdates));

				_disposableList.Add(new SydafenDbOrders());

				// Each check throws on failure, which skips the remaining steps and sends control
				// to the catch blocks; an AuthenticationException from the pin check gets its own
				// message.
				CheckPin();
				CheckMainCash();
				CheckDiscount();
				CheckPayments();
				CheckConfig();

				// The API token is not part of this dump.
				if (Settings.Default.FullLog)
				{
					PluginContext.Log.Info($"Current settings:\n" +
									   $"End Point: {Settings.Default.Endpoint}\n" +
									   $"Timeout Requests: {Settings.Default.RequestsTimeoutFromSec}\n" +
									   $"Timeout Send Nomenclature: {Settings.Default.SendNomenclatureTimeoutFromMin}\n" +
									   $"Flexible Discount Id: {Settings.Default.FlexibleDiscountId}\n" +
									   $"Bonus Payment Id: {Settings.Default.BonusPaymentId}\n" +
									   $"External Payment Id: {Settings.Default.ExternalPaymentId}\n" +
									   $"External Bonus Payment Id: {Settings.Default.ExternalBonusPaymentId}");
				}

				// These run only after every check above has passed.
				SydafenOrderHandler.SendOldOrders();
				SydafenDbOrders.RemoveOldOrders();
				SydafenOrderHandler.CheckCurrentOrders();

				// Covers sessions that are already open when the plugin loads, since the
				// subscription above reacts only to sessions opening.
				if (PluginContext.Operations.IsAllCafeSessionsOpen())
				{
					SendStopListAndProducts();
				}

				PluginContext.Operations.AddNotificationMessage("Sydafen плагин успешно запущен!", Sender);
			}
			catch (AuthenticationException e)
			{
				PluginContext.Log.Error("Incorrect pin code.", e);
				PluginContext.Operations.AddErrorMessage(
					"Не удалось запустить плагин. Проверьте корректность пинкода iikoFront в конфигурационном файле плагина", Sender);
				PluginContext.Shutdown(null);
			}
			catch (Exception e)
			{
				PluginContext.Log.Error("Start plugin error.", e);
				PluginContext.Operations.AddErrorMessage("Не удалось запустить Sydafen плагин!\n" + e.Message, Sender);
				PluginContext.Shutdown(null);
			}
		}

		private void CheckConfig()
		{
			// An empty endpoint, an empty token or an empty discount Guid each count as a broken
			// config; the exception reaches Start's general catch.
			if (String.IsNullOrEmpty(Settings.Default.Endpoint)
				|| String.IsNullOrEmpty(Settings.Default.SydafenApiToken)
				|| Settings.Default.FlexibleDiscountId == Guid.Empty)
			{
				throw new Exception("Проверьте корректность конфигурационного плагина");
			}
		}

		private void CheckPayments()
		{
			try
			{
				// There are two sources: types bound to this plugin's processor, and all enabled,
				// visible types that allow external processing.
				var activePaymentTypes =
					new List<IPaymentType>(PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor));
				var paymentTypes = PluginContext.Operations.GetPaymentTypes().Where(i =>
					i.IsEnabled
					&& !i.IsHidden
					&& i.CanBeExternalProcessed).ToList();

				SydafenPayment = paymentTypes.FirstOrDefault(i => i.Id == Settings.Default.ExternalPaymentId);
				SydafenExternalBonusPayment = paymentTypes.FirstOrDefault(i => i.Id == Settings.Default.ExternalBonusPaymentId);
				// Takes the first processor-bound type whose id differs from BonusPaymentId.
				SydafenLoyaltyPayment = activePaymentTypes.FirstOrDefault(i => i.Id != Settings.Default.BonusPaymentId);

				// The message names the first missing piece, but the catch below logs the
				// available types and rethrows a fixed English message in its place.
				if (activePaymentTypes == null
					|| activePaymentTypes.Count == 0
					|| SydafenPayment == null
					|| SydafenLoyaltyPayment == null
					|| SydafenExternalBonusPayment == null)
					throw new Exception(activePaymentTypes == null || activePaymentTypes.Count == 0
						? "Не найдены типы оплаты Sydafen"
						: SydafenPayment == null
							? "Не найден тип оплаты для оплаты заказов"
							: "Не найден тип оплаты для списания балов");
			}
			catch (Exception)
			{
				PrintPayments();

				throw new Exception("Error when try get payment type Sydafen.");
			}
		}

		private void PrintPayments()
		{
			string listPayments = "=============== Payment types list (plugin) ===============";
			// The null-conditional and the ?? fallback let the header still print when the API
			// returns null.
			var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor)?.Where(p => p.IsEnabled && !p.IsHidden).ToList();
			(paymentTypes ?? new List<IPaymentType>()).ForEach(p =>
			{
				listPayments += $"\nId: {p.Id} Name: {p.Name}";
			});
			PluginContext.Log.Info(listPayments + $"\n===========================================================");

			listPayments = "=============== Payment types list (external) ===============";
			// Unlike the filter in CheckPayments, this list also includes hidden types.
			paymentTypes = PluginContext.Operations.GetPaymentTypes()?.Where(p => p.IsEnabled && p.CanBeExternalProcessed).ToList();
			(paymentTypes ?? new List<IPaymentType>()).ForEach(p => {
				listPayments += $"\nId: {p.Id} Name: {p.Name}";
			});
			PluginContext.Log.Info(listPayments + $"\n============================================================");
		}

		private void CheckDiscount()
		{
			try
			{
				// A null result is turned into an exception so the catch logs the candidate
				// discounts.
				var discount = PluginContext.Operations.TryGetDiscountTypeById(Settings.Default.FlexibleDiscountId);
				if (discount == null)
				{
					throw new Exception("Проверьте корректность guid скидки в конфигурационном файле");
				}
			}
			catch (Exception)
			{
				PrintDiscount();

				throw new Exception("Error when try get discount type Sydafen.");
			}
		}

		private void PrintDiscount()
		{
			string listDiscounts = "=============== Discounts with flexible sum ===============";
			// Lists only non-deleted, active flexible-sum discounts.
			var discounts = PluginContext.Operations.GetDiscountTypes()?.Where(d => !d.Deleted && d.IsActive && d.DiscountByFlexibleSum).ToList();
			(discounts ?? new List<IDiscountType>()).ForEach(d =>
			{
				listDiscounts += $"\nId: {d.Id} Name: {d.Name}";
			});
			PluginContext.Log.Info(listDiscounts + $"\n===========================================================");
		}

		private void CheckMainCash()
		{
			// A parsable IsMainCashDesk setting overrides the terminal's own flag. For example,
			// "true" forces main-desk mode, while an empty value or "yes" fails the check and
			// falls back to IsMainTerminal.
			isMainCashDesk = (!string.IsNullOrWhiteSpace(Settings.Default.IsMainCashDesk) &&
							  bool.TryParse(Settings.Default.IsMainCashDesk, out var isMainCash))
				? isMainCash
				: PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal;

			if (isMainCashDesk)
			{
				// Only the main desk registers the payment system; the handle is kept for Dispose.
				_disposableList.Add(PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor, false));
			}

			PluginContext.Log.Info($"Is Main Cash Desk: {isMainCashDesk}");
		}

		private void SendStopListAndProducts()
		{
			// The previous timer is disposed before a new one is created, so repeated session
			// openings do not stack timers.
			if (_disposableList.Contains(_SydafenTimer))
			{
				_disposableList.Remove(_SydafenTimer);
				_SydafenTimer?.Dispose();
			}

			if (_disposableList.Contains(_stopList))
			{
				_disposableList.Remove(_stopList);
			}

			// The fresh instances are added to the list so Dispose reaches the current ones.
			_stopList = StopListObserver.Initialize();
			_SydafenTimer = new SydafenTimer();

			_disposableList.Add(_stopList);
			_disposableList.Add(_SydafenTimer);

			_stopList.SendStopListWhenPluginStarted();
		}

		/// <summary>
		/// Adapter for the CafeSessionOpening notification; the printer and view manager are
		/// ignored.
		/// </summary>
		private void SendStopListAndProducts((IReceiptPrinter Sender, IViewManager ViewManager) tuple) =>
			SendStopListAndProducts();

		private void CheckPin()
		{
			// If the pin is rejected, this throws and stops Start at its first check.
			Credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);
		}

		private void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			PluginContext.Log.Error($"Unobserver exception in task scheduler", e.Exception);
		}

		private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			PluginContext.Log.Error($"Unhandled exception in app domain", (Exception)e.ExceptionObject);
		}

		public void Dispose()
		{
			// Tolerates null entries, since _SydafenTimer and _stopList may have been added before
			// they were set.
			_disposableList?.ForEach(sub => sub?.Dispose());
		}
	}
}
