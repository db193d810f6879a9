/*
 * Holds an optional transaction id. No null-skipping attribute is set, so a null id serializes as
 * JSON null.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class Transaction
    {
        [JsonProperty("transactionId")]
        public Guid? TransactionId { get; set; }

        public Transaction()
        {

        }

        public Transaction(Guid? transactionId)
        {
            TransactionId = transactionId;
        }
    }
}
