/*
 * Part of a JSON-RPC order service that only declares string key names, which are visible to every
 * part of this partial class.
 */
using AustinHarris.JsonRpc;

using ObriRel.Front.Kiosk.Transport.Services.Interfaces;

namespace ObriRel.Front.Kiosk.Transport.Services {
	public partial class OrderService : JsonRpcService, IOrderService {
		/// <summary>
		/// Public, so code outside the class can refer to the same key name instead of repeating
		/// the literal.
		/// </summary>
		public const string OrderFromKioskKeyName = "kioskOrderKey";
		private const string OrderFromKioskValueName = "kioskOrder";
		private const string AddedPayments = "addedPayments";
		private const string Gifts = "gifts";
		private const string CustomerId = "customerId";
		private const string OrderId = "orderId";
		/// <summary>
		/// Also public; the other keys are private and can be used only inside this class.
		/// </summary>
		public const string IsNeedRecreateOrder = "isNeedRecreate";
		private const string Recreate = "recreateToDelivery";
		private const string BasketContent = "basketContent";
		private const string OrderParams = "orderParams";
		private const string AutoAddingDishes = "autoAddingDishes";
		private const string HoldPaymentKey = "holdPayment_";
		private const string HoldAuthKey = "holdAuth_";
		private const string OrderChangedKey = "orderChanged_";
		private const string DefaultDeliveryProductKey = "defaultDeliveryProductKey";
		private const string ExternalDataKey = "FenvoDexName";
	}
}
