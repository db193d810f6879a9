/*
 * The constructor clamps the configured bonus percentage and creates the API clients, the session
 * subscription and the menu button. It then runs Start on the same thread. Start resolves the
 * terminal group, checks the organization, picks the wallet and payment type used for bonus
 * payments, and prepares coupon program info. It also arms the hold-transaction timer and parses
 * the verification settings. If an exception escapes the retry loop's try block, the whole pass is
 * repeated after one minute, so construction can block until a pass succeeds. The public static
 * fields it fills are read elsewhere, so they only hold resolved values after the constructor
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Get.Common.Cache;
using ObriRel.Front.IIkoCard5.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.IikoTransportApiClient;
using Get.IikoTransportApiClient.DTOs.Response.Organizations;
using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.PaymentTypes;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
namespace ObriRel.Front.IIkoCard5
{
	[PluginLicenseModuleId(21016318)]
	public class IIkoCard5Plugin : IFrontPlugin
	{
		/// <summary>
		/// Static initializers run in textual order, so this database must stay above the
		/// collection created from it on the next field.
		/// </summary>
		private static readonly DataBase _dataBase = new DataBase(PluginContext.Integration.GetDataStorageDirectoryPath() + "\\GetIikoCard5.db", "RalsaZa");

		/// <summary>
		/// Keyed by Guid with a DateTime value, stored in the "HoldTransactions" collection of the
		/// database file opened above.
		/// </summary>
		public static readonly LiteDatabaseCollection<Guid, DateTime> HoldTransactionsCache = _dataBase.CreateNewCollection<Guid, DateTime>("HoldTransactions");

		/// <summary>
		/// Emptied each time a cafe session opens, so entries last for one session at most.
		/// </summary>
		public static readonly Dictionary<Guid, Guid> GuestsIikoBizIds = new Dictionary<Guid, Guid>();

		private CompositeDisposable _disposables;

		public static Guid WalletId;

		/// <summary>
		/// Read once when the type is initialized; Start matches it against marketing campaigns to
		/// find the program and the payment type.
		/// </summary>
		public static Guid PayProgramId = Properties.Settings.Default.PayProgramId;

		public static Guid TerminalGroupId;

		private static ICredentials _credentials;

		public static IPaymentType PayPaymentType;

		public static TransportApiClient TransportApiClient;

		public static POSApiClient PosApiClient;

		public static BonusProgramsHelper BonusProgramsHelper;

		public const string ExternalDataCoupone = "COUPON_EXT_DATA";

		public const string ExternalDataVerify = "VERIFY_EXT_DATA";

		public const string Sender = "External IikoCard Plugin";

		public static VerificationPointType VerifyPointType;

		public static VerificationType AuthVerifyType;

		public static VerificationType RegisterVerifyType;

		/// <summary>
		/// Null when the setting is zero or negative, otherwise clamped into 1..100: for example
		/// 150 becomes 100, 0 becomes null and 30 stays 30.
		/// </summary>
		public static int? MaxBonusPercentage;

		public IIkoCard5Plugin()
		{
            // Both handlers only log the exception.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
			if (Properties.Settings.Default.MaxBonusPercentage <= 0)
			{
				MaxBonusPercentage = null;
			}
			else if (Properties.Settings.Default.MaxBonusPercentage > 100)
			{
				MaxBonusPercentage = 100;
			}
			else
			{
				MaxBonusPercentage = Properties.Settings.Default.MaxBonusPercentage;
			}
			PluginContext.Log.Info($"The maximum bonus payment percentage value is set to '{MaxBonusPercentage}'(config value '{Properties.Settings.Default.MaxBonusPercentage}')");
			BonusProgramsHelper = new BonusProgramsHelper();
			// The assignments inside the initializer set the static client fields and also
			// register the clients for disposal with the plugin; TransportApiClient must exist
			// before Start uses it below.
			_disposables = new CompositeDisposable()
			{
				(TransportApiClient = new TransportApiClient("IIkoCard5Plugin")),
				PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening),
				(PosApiClient = new POSApiClient()),
				PluginContext.Operations.AddButtonToPluginsMenu("RalsaZaCard: SyncSettings", SyncSettings)
			};
			// Runs synchronously, so with the one-minute retry loop the constructor may not return
			// for a long time.
			Start();
		}

		private void CafeSessionOpening((IReceiptPrinter, IViewManager) tuple)
		{
			GuestsIikoBizIds.Clear();
		}

		/// <summary>
		/// Menu button handler: forces regeneration of coupon program info by blocking on the task,
		/// and reports any exception in a popup instead of rethrowing it.
		/// </summary>
		private void SyncSettings((IViewManager, IReceiptPrinter) tuple)
		{
			try
			{
				BonusProgramsHelper.GenerateCouponsProgramsInfo(regenerate: true).GetAwaiter().GetResult();
				tuple.Item1.ShowOkPopup("SyncSettings", "Successfully");
			}
			catch (Exception ex)
			{
				tuple.Item1.ShowErrorPopup(ex.Message ?? "");
			}
		}

		private void Start()
		{
			// Runs once, outside the retry loop, so a failed pass does not authenticate again.
			_credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.iikoUserPin);
			// Without a service name the plugin keeps starting and only shows an error message;
			// the created client is not stored in a field.
			if (!string.IsNullOrEmpty(Properties.Settings.Default.ExternalOperationsServiceName))
			{
				new ExternalOperationsClient(Properties.Settings.Default.ExternalOperationsServiceName, ExternalServicePluginType.Loyalty);
			}
			else
			{
				PluginContext.Log.Error("Error registering external operations. Please configure the ExternalOperationsServiceName parameter in the configuration file and restart iikoFront.");
				PluginContext.Operations.AddErrorMessage(Properties.Resources.ExternalOpsRegistrationError, "IIkoCard5Plugin");
			}
			// The flag is set only in the catch block, which is what makes the pass repeat.
			bool flag;
			do
			{
				flag = false;
				try
				{
					ITerminalsGroup hostTerminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
					TerminalGroupId = hostTerminalsGroup.Id;
					PluginContext.Log.Info($"UseHoldPaymentTransactions: {Properties.Settings.Default.UseHoldPaymentTransactions}");
					PluginContext.Log.Info(string.Format("Group: {0} - {1}", hostTerminalsGroup.Id, hostTerminalsGroup.Name));
					// The type name is fully qualified because the static field TransportApiClient
					// hides the class of the same name; ids are compared as strings.
					if (!TransportApiClient.GetOrganizations().Any((Organization x) => x.Id == ObriRel.Front.IIkoCard5.TransportApiClient.OrganizationId.ToString()))
					{
						throw new Exception(string.Format("Cannot find organisation {0} for the configured apiKey", ObriRel.Front.IIkoCard5.TransportApiClient.OrganizationId));
					}
					// Coupon-only mode skips resolving the wallet, the payment type and the
					// verification settings entirely.
					if (!Properties.Settings.Default.IsOnlyCoupons)
					{
						Guid paymentTypeId = Properties.Settings.Default.PaymentTypeId;
						Guid walletId = Properties.Settings.Default.WalletId;
						Guid paymentId = Guid.Empty;
						// When both ids are configured, no program or payment-type lookup is made.
						if (IsValidGuid(paymentTypeId) && IsValidGuid(walletId))
						{
							WalletId = walletId;
							paymentId = paymentTypeId;
						}
						else
						{
							// Otherwise the program is still required even if only the payment
							// type is missing; for example, a configured wallet with an empty
							// payment type id keeps the configured wallet but takes the first
							// payment type whose applicable campaigns contain PayProgramId.
							List<PaymentType> paymentTypes = TransportApiClient.GetPaymentTypes();
							Program program = (from x in BonusProgramsHelper.GetPrograms(isNeedThrowException: true).GetAwaiter().GetResult()
								where x.MarketingCampaigns.Any((MarketingCampaign y) => y.Id == PayProgramId)
								select x).FirstOrDefault();
							if (program is null || !program.WalletId.HasValue)
							{
								throw new Exception(string.Format("Cannot find program with wallet by programId {0}", PayProgramId));
							}
							PluginContext.Log.Info($"Finded loya program \"{program.Name}\", walletId is {program.WalletId.Value}");
							// A configured wallet id wins over the program's wallet.
							WalletId = (IsValidGuid(walletId) ? walletId : program.WalletId.Value);
							if (!IsValidGuid(WalletId))
							{
								throw new Exception("Wallet id is null or empty");
							}
							if (!IsValidGuid(paymentTypeId))
							{
								PaymentType paymentType = paymentTypes.FirstOrDefault((PaymentType x) => x.ApplicableMarketingCampaigns.Contains(PayProgramId));
								if (paymentType is null || paymentType.Id == Guid.Empty)
								{
									throw new Exception($"Cannot find payment type for program {program.Name}({PayProgramId})");
								}
								PluginContext.Log.Info("Finded paymentType \"" + paymentType.Name + "\"");
								paymentId = paymentType.Id;
								if (!IsValidGuid(paymentId))
								{
									throw new Exception("PayPaymentTypeId id is null or empty");
								}
							}
							else
							{
								paymentId = paymentTypeId;
							}
						}
						// A hidden or disabled payment type fails the pass, which is then retried.
						PayPaymentType = PluginContext.Operations.GetPaymentTypeById(paymentId);
						if (PayPaymentType.IsHidden || !PayPaymentType.IsEnabled)
						{
							throw new Exception($"Pay payment type \"{PayPaymentType.Name}\" is hidden[{PayPaymentType.IsHidden}] or is disabled[{!PayPaymentType.IsEnabled}]]");
						}
						PluginContext.Log.Info($"Used payment type \"{PayPaymentType.Name}\"[{PayPaymentType.Id}] (isCombinable[{PayPaymentType.IsCombinable}], isHidden[{PayPaymentType.IsHidden}], isEnabled[{PayPaymentType.IsEnabled}])");
					}
					else
					{
						PluginContext.Log.Info($"The ability to pay for orders by iikoCard is disabled, IsOnlyCoupons: {Properties.Settings.Default.IsOnlyCoupons}");
					}
					// Unlike SyncSettings, this call does not force regeneration.
					BonusProgramsHelper.GenerateCouponsProgramsInfo().GetAwaiter().GetResult();
					BonusProgramsHelper.CheckManualConditions();
					// A failed terminal check is not retried: the plugin asks for shutdown,
					// preferring the inner exception's message, and execution then continues past
					// the catch.
					try
					{
						TransportApiClient.CheckTerminalAvailability();
					}
					catch (Exception ex2)
					{
						string text = ((ex2.InnerException != null) ? ex2.InnerException.Message : ex2.Message);
						PluginContext.Operations.AddErrorMessage(text, "External IikoCard Plugin");
						PluginContext.Log.Error(text);
						PluginContext.Shutdown("Plugin will be disposed, reason: " + ex2.Message);
					}
					CancelHoldTransactionsTimer.SetTimer();
					TransportApiClient.SetTimeOut();
					PosApiClient.SetTimeOut();
					// Collects the verification warnings, joined by newlines, so they appear as
					// one error message.
					string text2 = string.Empty;
					if (!Properties.Settings.Default.IsOnlyCoupons)
					{
						VerifyPointType = EnumsHelper.GetEnumValue<VerificationPointType>(Properties.Settings.Default.VerifyPointType);
						AuthVerifyType = EnumsHelper.GetEnumValue<VerificationType>(Properties.Settings.Default.AuthVerifyType);
						RegisterVerifyType = EnumsHelper.GetEnumValue<VerificationType>(Properties.Settings.Default.RegisterVerifyType);
						// GetEnumValue results of -1 are treated as unknown: the point type falls
						// back to None and each verification type falls back to Sms. App is also
						// downgraded to Sms, while -2 is kept and only logged as test mode.
						if (VerifyPointType == (VerificationPointType)(-1))
						{
							VerifyPointType = VerificationPointType.None;
							PluginContext.Log.Error("Unknown verify point type: " + Properties.Settings.Default.VerifyPointType);
							text2 = Properties.Resources.UnknownVerifyPointType;
						}
						if (AuthVerifyType == (VerificationType)(-1))
						{
							AuthVerifyType = VerificationType.Sms;
							PluginContext.Log.Error("Unknown verify type: " + Properties.Settings.Default.AuthVerifyType);
							string text3 = Properties.Resources.UnknownAuthVerifyType;
							text2 = (string.IsNullOrEmpty(text2) ? text3 : (text2 + "\n" + text3));
						}
						else if (AuthVerifyType == VerificationType.App)
						{
							AuthVerifyType = VerificationType.Sms;
							PluginContext.Log.Error("This verification type '" + Properties.Settings.Default.AuthVerifyType + "' is not currently supported.");
							string text4 = Properties.Resources.UnsupportedAuthVerifyType;
							text2 = (string.IsNullOrEmpty(text2) ? text4 : (text2 + "\n" + text4));
						}
						else if (AuthVerifyType == (VerificationType)(-2))
						{
							PluginContext.Log.Warn("IS TEST MODE. Verification type is '" + Properties.Settings.Default.AuthVerifyType + "'.");
						}
						if (RegisterVerifyType == (VerificationType)(-1))
						{
							RegisterVerifyType = VerificationType.Sms;
							PluginContext.Log.Error("Unknown verify type: " + Properties.Settings.Default.RegisterVerifyType);
							string text5 = Properties.Resources.UnknownRegisterVerifyType;
							text2 = (string.IsNullOrEmpty(text2) ? text5 : (text2 + "\n" + text5));
						}
						else if (RegisterVerifyType == VerificationType.App)
						{
							RegisterVerifyType = VerificationType.Sms;
							PluginContext.Log.Error("This verification type '" + Properties.Settings.Default.RegisterVerifyType + "' is not currently supported.");
							string text6 = Properties.Resources.UnsupportedRegisterVerifyType;
							text2 = (string.IsNullOrEmpty(text2) ? text6 : (text2 + "\n" + text6));
						}
						else if (RegisterVerifyType == (VerificationType)(-2))
						{
							PluginContext.Log.Warn("IS TEST MODE. Verification type is '" + Properties.Settings.Default.RegisterVerifyType + "'.");
						}
						PluginContext.Log.Info("after parse all verify types");
						if (!string.IsNullOrEmpty(text2))
						{
							PluginContext.Operations.AddErrorMessage(text2, "External IikoCard Plugin");
						}
						// Runs only when bonus payments are enabled, after the verification types
						// are final.
						ValidateMessagesSettings();
					}
				}
				catch (Exception ex3)
				{
					// Any failure logs only the message, waits 60000 ms, and repeats every step of
					// the pass, so the static fields are reassigned on the next pass.
					PluginContext.Log.Error(ex3.Message);
					Thread.Sleep(60000);
					flag = true;
				}
			}
			while (flag);
		}

		/// <summary>
		/// Nothing is reported when SMS sending is possible; otherwise an error message is chosen
		/// from the verify point and auth type.
		/// </summary>
		private void ValidateMessagesSettings()
		{
			PluginContext.Log.Info("Validating message settings");
			string text = Enum.GetName(typeof(VerificationPointType), VerifyPointType);
			string text2 = Enum.GetName(typeof(VerificationType), AuthVerifyType);
			PluginContext.Log.Info("VerificationType is " + text);
			PluginContext.Log.Info("AuthVerifyType is " + text2);
			PluginContext.Log.Info("VerifyPointType is " + text + " and the auth verification type is " + text2 + " starting to check sms sending possibility");
			if (TransportApiClient.CheckSmsSendingPossibility())
			{
				return;
			}
			string text7;
			// Only OnAuth with Sms and OnPay with Sms get their own messages; every other
			// combination, such as None with None, uses SmsBalanceZero_None_Sms.
			switch (VerifyPointType)
			{
			case VerificationPointType.OnAuth when AuthVerifyType == VerificationType.Sms:
				text7 = Properties.Resources.SmsBalanceZero_OnAuth_Sms;
				break;
			case VerificationPointType.OnAuth when AuthVerifyType == VerificationType.None:
				text7 = Properties.Resources.SmsBalanceZero_None_Sms;
				break;
			case VerificationPointType.OnPay when AuthVerifyType == VerificationType.Sms:
				text7 = Properties.Resources.SmsBalanceZero_OnPay_Sms;
				break;
			case VerificationPointType.OnPay when AuthVerifyType == VerificationType.None:
				text7 = Properties.Resources.SmsBalanceZero_None_Sms;
				break;
			case VerificationPointType.None when AuthVerifyType == VerificationType.Sms:
				text7 = Properties.Resources.SmsBalanceZero_None_Sms;
				break;
			default:
				text7 = Properties.Resources.SmsBalanceZero_None_Sms;
				break;
			}
			PluginContext.Operations.AddErrorMessage(text7, "External IikoCard Plugin");
		}

		/// <summary>
		/// Both null and Guid.Empty count as invalid; a plain Guid argument converts to a nullable
		/// with HasValue true, so only the empty check matters for it.
		/// </summary>
		private bool IsValidGuid(Guid? guid)
		{
			if (guid.HasValue)
			{
				return guid.Value != Guid.Empty;
			}
			return false;
		}

		private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			PluginContext.Log.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
		}

		/// <summary>
		/// Disposes both clients, the session subscription and the menu button together.
		/// </summary>
		public void Dispose()
		{
			CompositeDisposable disposables = _disposables;
			if (disposables != null)
			{
				disposables.Dispose();
			}
		}
	}
}
