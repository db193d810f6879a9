/*
 * Holds a wallet balance as read from JSON, and a converted form of it for returning.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class WalletBalance
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("programType")]
        public string ProgramType { get; set; }
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }

    public class WalletToReturn
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("balance")]
        public int Balance { get; set; }

        /// <summary>
        /// Wallets built without a source balance default to the DISCOUNT type.
        /// </summary>
        public WalletToReturn()
        {
            Type = "DISCOUNT";
        }

        /// <summary>
        /// A ProgramType of "Money" maps to DEPOSIT, and any other value, including null, maps to
        /// BONUS. The cast truncates the decimal balance toward zero, so 99.9 becomes 99.
        /// </summary>
        public WalletToReturn(WalletBalance walletBalance)
        {
            Id = walletBalance.Id;
            Name = walletBalance.Name;
            Type = walletBalance.ProgramType == "Money"? "DEPOSIT" : "BONUS";
            Balance = (int)walletBalance.Balance;
        }
    }
}
