/*
 * Plugin entry point. The constructor registers the external-operations component and subscribes
 * to order deletion, session close and storno notifications. It then validates the settings,
 * registers the payment processor and selects the payment type that other code reads from the
 * static PaymentType. Every handle goes into _subscriptions and is disposed together in Dispose. A
 * validation failure shows an operator error, is logged and calls PluginContext.Shutdown, while
 * the subscriptions already made stay in the list.
 */
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using ObriRel.NewPaySBP.DTOs;
using ObriRel.NewPaySBP.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.NewPaySBP.Helpers;
using ObriRel.NewPaySBP.Exceptions;
using Get.Component.KioskExternalOperations.Handlers;
using ObriRel.NewPaySBP.Properties;

namespace ObriRel.NewPaySBP
{
	/// <summary>
	/// Плагин оплаты NewPay SBP
	/// </summary>
	[PluginLicenseModuleId(21016318)]
	public class NewPaySBPPlugin : IFrontPlugin
	{
		/// <summary>
		/// Кредентиалы для выполнения списания.
		/// </summary>
		public static Resto.Front.Api.Data.Security.ICredentials Credentials;

		public const string CustomDataKey = "NEWPAY_SBP";
		public const string Sender = "NewPay SBP";

		/// <summary>
		/// Set once near the end of the constructor. It stays null when startup stops before a
		/// payment type is selected.
		/// </summary>
		public static IPaymentType PaymentType;

		private ExternalOperations _externalOperations = null;
		/// <summary>
		/// Holds every registration and subscription handle so that Dispose can release them all in
		/// insertion order.
		/// </summary>
		private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

		/// <summary>
		/// Конструктор плагина
		/// </summary>
		public NewPaySBPPlugin()
		{
			// ==>Реализации внешних операций с участием киоска.
			_externalOperations = new ExternalOperations();
			// SBP
			var brirariaSbpPlugin = BrirariaRecipient.RegisterBrirariaSbpComponent(Settings.Default.ExternalOperationsServiceName, new Get.Component.KioskExternalOperations.Models.Sbp.SbpExternalOperations(_externalOperations));
			// Registered before any settings check, so this component is added even when
			// validation later fails.
			_subscriptions.Add(brirariaSbpPlugin);
			// <==

			// ==> Подпишемся на события
			_subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OrderHandler.OrderDeleted));
			// The refunded and canceled order sets are cleared when the cafe session closes, so
			// their contents last only for one session.
			_subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe((tuple) =>
			{
				PaymentHandler.RefundedOrders.Clear();
				PaymentHandler.CanceledOrders.Clear();
			}));
			_subscriptions.Add(PluginContext.Notifications.OrderStorned.Subscribe((tuple) =>
			{
				CustomDataHandler.RemoveCustomData(tuple.Item1);
			}));
			// <==

			// ==> Регистрация платежного провайдера
			try
			{
				// PIN is checked first; a successful check also fills Credentials. Each failed
				// check throws into the catch below, which logs the error and shuts the plugin
				// down.
				if (!PluginSettingsHelper.PinCorrect())
				{
					PluginContext.Operations.AddErrorMessage("Приложение выключено.\nИсправьте конфигурационный файл плагина NewPay.", Sender);
					throw new Exception("Incorrect employee PIN code.");
				}

				if (!PluginSettingsHelper.BaseUrlCorrect())
				{
					PluginContext.Operations.AddErrorMessage("Приложение выключено.\nИсправьте URL в конфигурационном файле плагина NewPay.", Sender);
					throw new Exception("Incorrect BaseURL.");
				}

				if (!PluginSettingsHelper.CheckPayUrlCorrect())
				{
					PluginContext.Operations.AddErrorMessage("Приложение выключено.\nИсправьте URL получения QR в конфигурационном файле плагина NewPay.", Sender);
					throw new Exception("Incorrect CheckPayUrl.");
				}

				var processor = new NewPayPaymentProcessor();
				// The returned handle is kept so that Dispose unregisters the payment system.
				var provider = PluginContext.Operations.RegisterPaymentSystem(processor);
				_subscriptions.Add(provider);

				var paymentTypeId = Guid.Empty;
				// Only enabled, non-hidden types count, and the null-conditional operator turns a
				// null result into the "no types" branch.
				var availablePaymentsTypes = PluginContext.Operations.GetActivePaymentTypes(processor.PaymentSystemKey)
				   ?.Where(x => x.IsEnabled && !x.IsHidden);

				if (availablePaymentsTypes == null || availablePaymentsTypes.Count() == 0)
				{
					PluginContext.Operations.AddErrorMessage("Форма оплаты NewPay не настроена или удалена.\nСоздайте новую и настройте ее в iikoFront.", Sender);
					PluginContext.Log.Error("There are no payment types configured. Or are they removed or hidden.");
					PluginContext.Shutdown();
					// This path returns without throwing, so the generic startup error in the
					// catch block is not shown.
					return;
				}

				// Selection rule: an empty configured id, or one not among the available types,
				// falls back to the first available type; otherwise the configured id is used. For
				// example, an unset PaymentTypeId picks the first listed type and logs a warning.
				if (Settings.Default.PaymentTypeId == Guid.Empty)
				{
					paymentTypeId = availablePaymentsTypes.First().Id;
					PluginContext.Log.Warn("Id of the payment type is not specified in the configuration file, the first one will be used.");
				}
				else if (!availablePaymentsTypes.Any(x => x.Id == Settings.Default.PaymentTypeId))
				{
					paymentTypeId = availablePaymentsTypes.First().Id;
					PluginContext.Log.Warn($"Cannot find payment type by id '{Settings.Default.PaymentTypeId}', it may be deleted or hidden, the first one will be used.");
				}
				else
				{
					paymentTypeId = Settings.Default.PaymentTypeId;
				}

				// This cannot fail, because paymentTypeId was always taken from
				// availablePaymentsTypes.
				PaymentType = availablePaymentsTypes.First(x => x.Id == paymentTypeId);
				string text = "=========== PAYMENT TYPES ===========";
				foreach (var i in availablePaymentsTypes)
				{
					// Lists every available type and prefixes the chosen one with the USED marker.
					text += string.Format("\n{0}{1} : {2}", i.Id == paymentTypeId ? "**** USED ****  " : "", i.Id, i.Name);
				}
				PluginContext.Log.Info(text);
				// Only whether the key and token are set is logged; their values are masked.
				PluginContext.Log.Info("NewPay api settings:" +
					$"\napi-key - {(string.IsNullOrEmpty(Settings.Default.ApiKey) ? "" : "***")}" +
					$"\nuser-token - {(string.IsNullOrEmpty(Settings.Default.PosToken) ? "" : "***")}");
				PluginContext.Operations.AddNotificationMessage("Приложение NewPay запущено!", Sender);
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Произошла ошибка при запуске приложения NewPay.", Sender);
				PluginContext.Log.Error($"{e}");
				PluginContext.Shutdown();
			}
			// <==
		}

		public void Dispose()
		{
			// The null-conditional call skips any null handle in the list.
			_subscriptions.ForEach(s => s?.Dispose());
		}
	}
}
