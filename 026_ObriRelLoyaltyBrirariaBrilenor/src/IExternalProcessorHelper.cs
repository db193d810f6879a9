using System;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient.Dtos;
using ObriRel.Loyalty.Briraria.Brilenor.Core;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using static System.String;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    public interface IExternalProcessorHelper
    {
        bool IsSuccessfulResponse(BasePurchaseResponse response, out string errorMessage);
        /// <summary>
        /// Returns true when a number of available bonuses can be read from the service's error
        /// text, placing it in availableBonuses.
        /// </summary>
        bool ParseAvailableBonusesFromErrorMessage(string errorMessage, out int availableBonuses);
        /// <summary>
        /// Sends a refund for the given client and returns the service result, checked with
        /// IsSuccessfulResponse.
        /// </summary>
        BasePurchaseResponse RefundOrder(string clientId);
        bool IsBonusPaymentAvailable();
        bool IsSecondBlockReady { get; set; }
    }
}
