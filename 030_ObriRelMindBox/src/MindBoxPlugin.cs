/*
 * Starts the plugin. The constructor checks the required settings, registers the payment
 * processor, looks up the configured payment and discount types, and publishes them with the API
 * client and QR mode in static fields, so they can be read without an instance. A missing discount
 * type only raises a warning. A missing payment type, a setting failure or any other exception
 * lands in the catch block, which logs the error, shows a message and shuts the plugin down. A
 * background task later checks whether bonus payment is available, and Dispose releases the
 * registrations made at startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using ObriRel.MindBox.Handlers;
using ObriRel.MindBox.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;

namespace ObriRel.MindBox
{
	[PluginLicenseModuleIdAttribute(21016318)]
	public class MindBoxPlugin : IFrontPlugin
	{
		/// <summary>
		/// Public key constants for external data, usable by other code without an instance.
		/// </summary>
		public const string ExternalDataKeyCustomerInfo = "MindBoxCustomerInfo";
		public const string ExternalDataKeySecondDrinkFree = "MindBoxSecondDrinkFree";
		public const string PluginName = "MindBox";

		private readonly List<IDisposable> _subscriptions;
		private ExternalOperations _externalOperations;
		private MindBoxPaymentProcessor _paymentProcessor;
		
		public static ApiClient MindBoxApiClient;
		public static Resto.Front.Api.Data.Payments.IPaymentType PaymentType;
		public static Resto.Front.Api.Data.Orders.IDiscountType DiscountType;
		internal static DTOs.QrContainsType QrContainsType;

		public MindBoxPlugin()
		{
			try
			{
				var paymentTypeId = Settings.Default.PaymentTypeId; 
				var freeDiscountId = Settings.Default.FreeDiscountId; 

				_paymentProcessor = new MindBoxPaymentProcessor();
				
		
				// Every listed string setting must be non-empty. RequestTimeOut must also parse as
				// an integer above zero, so 0 or -5 fails here. Any failure shows an error and
				// throws into the catch block below.
				if (
					string.IsNullOrEmpty(Settings.Default.BaseUrl) ||
					string.IsNullOrEmpty(Settings.Default.IikoPin) ||
					string.IsNullOrEmpty(Settings.Default.ExternalOperationsServiceName) ||
					string.IsNullOrEmpty(Settings.Default.AuthorizationHeaderName) ||
					string.IsNullOrEmpty(Settings.Default.AuthorizationHeaderValue) ||
					string.IsNullOrEmpty(Settings.Default.PointOfContactExternalId) ||
					string.IsNullOrEmpty(Settings.Default.EndpointId) ||
					!int.TryParse(Settings.Default.RequestTimeOut.ToString(), out int requestTimeOut) ||
					requestTimeOut <= 0
				)
				{
					PluginContext.Operations.AddErrorMessage(
						Resources.InvalidConfigFileSettings, PluginName);
					throw new Exception("Incorrect configuration file settings");
				}

				_externalOperations = new ExternalOperations();
				MindBoxApiClient = new ApiClient();
				var orderHandler = new OrderHandler();

				if (!string.IsNullOrEmpty(Settings.Default.ExternalOperationsServiceName))
				{
					var externalOperationClient = new ExternalOperationsClient(
						Settings.Default.ExternalOperationsServiceName,
						ExternalServicePluginType.Loyalty
					);
				}
				else
				{
					PluginContext.Log.Error(
						"Error registering external operations. Please configure the ExternalOperationsServiceName parameter in the configuration file and restart iikoFront.");

					PluginContext.Operations.AddErrorMessage(
						Resources.ExternalOpsRegistrationError, PluginName
					);
				}

				// The payment system registration is stored here so that Dispose can release it.
				_subscriptions = new List<IDisposable>
				{
					PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor)
				};

				// Takes the first discount type that is not deleted, is active, allows a flexible
				// sum and has the configured id. If none matches, the result is null.
				DiscountType = PluginContext.Operations.GetDiscountTypes()
					.FirstOrDefault(i => !i.Deleted && i.IsActive && i.DiscountByFlexibleSum && i.Id == freeDiscountId);

				// Takes the first payment type that is enabled, not hidden and has the configured
				// id. A null result is fatal below.
				PaymentType = PluginContext.Operations.GetPaymentTypes()
					.FirstOrDefault(i => i.IsEnabled && !i.IsHidden && i.Id == paymentTypeId);
				
				QrContainsType = Helpers.GetEnumValue<DTOs.QrContainsType>(Settings.Default.QrContains);
				PluginContext.Log.Info($"Set 'QrContainsType' prop '{QrContainsType}' , from config prop 'QrContains' = '{Settings.Default.QrContains}'");
				
				// A missing discount type is only a warning, so startup goes on without it.
				if (DiscountType is null)
				{
					PluginContext.Operations.AddWarningMessage(Resources.InvalidDiscountIdWarning,
						PluginName);
					PluginContext.Log.Error("Invalid discount type id. Check the configuration file.");
				}

				if (PaymentType is null)
				{
					PluginContext.Operations.AddErrorMessage(Resources.InvalidPaymentTypeId, PluginName);

					throw new Exception("Invalid payment type id. Check the configuration file.");
				}

				// Lists the available type ids in the log when full logging is on.
				if (Settings.Default.FullLogging) PrintingTypes();

				// Runs without being awaited, so the constructor returns at once. It polls up to
				// 10 times, 5 seconds apart, which is about 50 seconds at most, and then checks
				// bonus availability whether or not the block became ready.
				_ = Task.Run(async () =>
				{
					for (var retryCount = 0; !Helpers.IsSecondBlockReady && retryCount < 10; retryCount++)
					{
						await Task.Delay(5000).ConfigureAwait(false);
					}

					if (!Helpers.IsBonusPaymentAvailable())
					{
						PluginContext.Operations.AddErrorMessage(
							"Оплата бонусами в киоске недоступна.", PluginName
						);
					}
				});

				PluginContext.Operations.AddNotificationMessage(Resources.MindBoxPluginStarted, PluginName);
			}
			catch (Exception ex)
			{
				// Called on failure too, though it writes only when full logging is on.
				PrintingTypes();
				PluginContext.Log.Error(ex.Message, ex);

				PluginContext.Operations.AddErrorMessage(string.Format(
					Resources.PluginStartFailedSupport, PluginName), PluginName);

				// Stops the plugin after a failed start, so the static fields may stay partly set.
				PluginContext.Shutdown();
			}
		}

		/// <summary>
		/// Throws if either type lookup returns null. Payment types come only from those active for
		/// this processor's key.
		/// </summary>
		private void PrintingTypes()
		{
			// Вывод на лог ID платежных и скидочных типов
			var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey)
				                   ?.Where(x => x.IsEnabled && !x.IsHidden) ??
			                   throw new Exception("First, you need to create a payment type");

			var discountTypes = PluginContext.Operations.GetDiscountTypes()
				                    ?.Where(i => !i.Deleted && i.IsActive && i.DiscountByFlexibleSum) ??
			                    throw new Exception("First, you need to create a discounts type with DiscountByFlexibleSum");

			if (Settings.Default.FullLogging)
			{
				var strPaymentTypes = "=========== PAYMENT TYPES ===========";
				var strDiscountTypes = "=========== DISCOUNT TYPES ===========";
				foreach (var paymentType in paymentTypes)
					strPaymentTypes += $"\n{paymentType.Id} : {paymentType.Name}";
				foreach (var discountType in discountTypes)
					strDiscountTypes += $"\n{discountType.Id} : {discountType.Name}";

				// Discount types are logged before payment types. Each entry is on its own line as
				// "Id : Name".
				PluginContext.Log.Info(strDiscountTypes);
				PluginContext.Log.Info(strPaymentTypes);
			}
		}

		public void Dispose()
		{
			// The list is null when the constructor failed before the registration was made.
			if (_subscriptions == null)
				return;

			foreach (var i in _subscriptions)
				i?.Dispose();
		}
	}
}
