/*
 * Maps a wallet balance response onto typed properties, with a list of Wallet entries that each
 * carry a decimal balance. Json.NET matches each property by the name in its JsonProperty
 * attribute, not by the C# name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class BlueWalletBalanceResponseDTO : ResponseDTO
    {
        [JsonProperty("currentBatchNumber")]
        public int CurrentBatchNumber { get; set; }

        [JsonProperty("transactionType")]
        public string TransactionType { get; set; }

        [JsonProperty("approvalCode")]
        public string ApprovalCode { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// A response can hold several wallets, and each one has its own status, balance and
        /// holder.
        /// </summary>
        [JsonProperty("wallets")]
        public List<Wallet> Wallets { get; set; }
    }

    public class Wallet
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("externalWalletId")]
        public string ExternalWalletId { get; set; }

        [JsonProperty("walletPin")]
        public string WalletPin { get; set; }

        [JsonProperty("walletStatus")]
        public string WalletStatus { get; set; }

        [JsonProperty("walletBalance")]
        public decimal WalletBalance { get; set; }

        [JsonProperty("walletProgramGroupName")]
        public string WalletProgramGroupName { get; set; }

        [JsonProperty("walletHolderName")]
        public string WalletHolderName { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Declared as object, so Json.NET keeps the customer JSON as an untyped value such as a
        /// JObject rather than a Customer.
        /// </summary>
        [JsonProperty("customer")]
        public object Customer { get; set; }
    }
}
