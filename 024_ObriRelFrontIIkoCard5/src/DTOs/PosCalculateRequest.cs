/*
 * Defines the JSON shapes for a calculate call and its reply. The constructor builds the whole
 * request from one order ID and one payment campaign ID. The reply lists applicable campaigns,
 * each with a wallet and a min/max payment sum. The footer, loyalty result and user data stay
 * untyped objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class PosCalculateRequest
    {
        public PosCalculateRequest(Guid orderId, Guid paymentMarketingCampaignId)
        {
            // The campaign list always holds exactly the one ID passed in, and DiscountsMode is
            // fixed at 0.
            Request = new RequestCalculate
            {
                DiscountsMode = 0,
                OrderId = orderId,
                PaymentMarketingCampaigns = new List<Guid>
                {
                    paymentMarketingCampaignId
                }
            };
        }

        [JsonProperty("request")]
        public RequestCalculate Request { get; set; }

    }

    public class RequestCalculate
    {
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        [JsonProperty("paymentMarketingCampaigns")]
        public List<Guid> PaymentMarketingCampaigns { get; set; }
        [JsonProperty("discountsMode")]
        public int DiscountsMode { get; set; }
    }

    public class PosCalculateResponse
    {
        [JsonProperty("applicableMarketingCampaignInfos")]
        public List<PosApplicableMarketingCampaignInfo> ApplicableMarketingCampaignInfos { get; set; }
        [JsonProperty("chequeFooter")]
        public object ChequeFooter { get; set; }
        /// <summary>
        /// The JSON name "loyatyResult" is kept exactly as the shown code has it, because
        /// deserialization matches on this name.
        /// </summary>
        [JsonProperty("loyatyResult")]
        public object LoyatyResult { get; set; }
        [JsonProperty("userData")]
        public object UserData { get; set; }
    }

    public class PosApplicableMarketingCampaignInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("paymentLimit")]
        public PaymentLimit PaymentLimit { get; set; }
        [JsonProperty("walletId")]
        public Guid WalletId { get; set; }
    }

    /// <summary>
    /// Holds the bounds of the sum that may be paid through the campaign.
    /// </summary>
    public class PaymentLimit
    {
        [JsonProperty("maxSum")]
        public decimal MaxSum { get; set; }
        [JsonProperty("minSum")]
        public decimal MinSum { get; set; }
    }

}
