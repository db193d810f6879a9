/*
 * Request to hold a sum on a customer's wallet. It reuses CancelHoldMoneyRequest for the
 * organization id and optional transaction id, and adds customer, wallet, sum and comment.
 */
using System;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class HoldMoneyRequest : CancelHoldMoneyRequest
    {
        /// <summary>
        /// Unlike its base class, it has no parameterless constructor.
        /// </summary>
        public HoldMoneyRequest(Guid organizationId, Guid customerId, Guid walletId, decimal sum, string comment, Guid? transactionId = null) : base(organizationId, transactionId)
        {
            CustomerId = customerId;
            WalletId = walletId;
            Sum = sum;
            Comment = comment;
        }

        [JsonProperty(PropertyName = "customerId")]
        public Guid CustomerId { get; set; }

        [JsonProperty(PropertyName = "walletId")]
        public Guid WalletId { get; set; }

        /// <summary>
        /// decimal keeps an amount such as 10.50 exact when serialized.
        /// </summary>
        [JsonProperty(PropertyName = "sum")]
        public decimal Sum { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }
    }
}
