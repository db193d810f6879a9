/*
 * Builds the JSON body that holds a sum on a customer's wallet in one organization, with a comment
 * and an optional transaction ID.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers
{
    public class HoldMoneyRequest : RequestSinglOrg
    {
        /// <summary>
        /// Null by default, and then left out of the JSON. The other four members have no
        /// null-ignoring attribute.
        /// </summary>
        [JsonProperty("transactionId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? TransactionId;
        [JsonProperty("customerId")]
        public Guid CustomerId { get; set; }
        [JsonProperty("walletId")]
        public Guid WalletId{ get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        public HoldMoneyRequest(Guid organizationId, Guid customerId, Guid walletId, decimal sum, string comment, Guid? transactionId = null): base(organizationId)
        {
            CustomerId = customerId;
            WalletId = walletId;
            Sum = sum;
            Comment = comment;
            TransactionId = transactionId;
        }
    }
}
