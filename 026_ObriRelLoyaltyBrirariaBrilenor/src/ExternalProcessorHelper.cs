using System.Text.RegularExpressions;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos;
using Resto.Front.Api;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    public class ExternalProcessorHelper : IExternalProcessorHelper
    {
        private const int SuccessfulResult = 0;
        private static readonly Regex AvailableBonuses = new Regex(@"доступно\D*(\d+)", RegexOptions.IgnoreCase);
        private readonly IApiClient _apiClient;

        public ExternalProcessorHelper(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public bool IsSecondBlockReady { get; set; }

        /// <summary>
        /// A response is successful when it came and its Result is 0; otherwise its ErrorMessage is the
        /// error (null when no response came).
        /// </summary>
        public bool IsSuccessfulResponse(BasePurchaseResponse response, out string errorMessage)
        {
            if (response != null && response.Result == SuccessfulResult)
            {
                errorMessage = string.Empty;
                return true;
            }

            errorMessage = response?.ErrorMessage;
            return false;
        }

        /// <summary>
        /// The service refuses a check for more points than the guest has with the points available in
        /// its text, e.g. "Недостаточно баллов, доступно: 120".
        /// </summary>
        public bool ParseAvailableBonusesFromErrorMessage(string errorMessage, out int availableBonuses)
        {
            availableBonuses = 0;
            var match = AvailableBonuses.Match(errorMessage ?? string.Empty);
            return match.Success && int.TryParse(match.Groups[1].Value, out availableBonuses);
        }

        /// <summary>
        /// Refunds the client's purchase booked by hold payment: POST cashdesk/purchase/refund with the
        /// client's GUID, as the other purchase calls.
        /// </summary>
        public BasePurchaseResponse RefundOrder(string clientId)
        {
            return _apiClient.PostAsync<BasePurchaseRequest, BasePurchaseResponse>("cashdesk/purchase/refund", new BasePurchaseRequest(clientId)).Result;
        }

        /// <summary>
        /// Bonuses can pay at the kiosk only when the kiosk's payment type (known after the kiosk
        /// initialized the plugin) and the plugin's payment type can stand in one order.
        /// </summary>
        public bool IsBonusPaymentAvailable()
        {
            var kioskPaymentType = ExternalOperationProcessor.PaymentTypeKiosk;
            var loyaltyPaymentType = Tseh85LoyaltyPlugin.Tseh85LoyaltyPaymentType;
            if (kioskPaymentType == null)
            {
                PluginContext.Log.Error("Kiosk payment type not found.");
                return false;
            }

            if (loyaltyPaymentType.IsCombinable && kioskPaymentType.IsCombinable &&
                (loyaltyPaymentType.PrintCheque == kioskPaymentType.PrintCheque ||
                 loyaltyPaymentType.FiscalizeAsDiscount || loyaltyPaymentType.ProcessAsDiscount ||
                 kioskPaymentType.FiscalizeAsDiscount || kioskPaymentType.ProcessAsDiscount))
            {
                return true;
            }

            PluginContext.Log.Error("Payment with bonuses is unavailable at the kiosk: the payment types are not combinable.");
            return false;
        }
    }
}
