/*
 * Deserialization target for a successful userWallets reply from the POS server: the guest's
 * profile and the list of wallets with their balances.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.BizLoyalty.DTOs
{
    public class UserWalletsResponse
    {
        [JsonProperty("userData")]
        public UserData UserData;

        [JsonProperty("userWallets")]
        public List<UserWallet> UserWallets { get; set; }
    }

    public class UserWallet
    {
        [JsonProperty("id")]
        public System.Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isInteger")]
        public bool IsInteger { get; set; }

        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }

    public class UserData
    {
        [JsonProperty("birthday")]
        public object Birthday;

        [JsonProperty("fullName")]
        public string FullName;

        [JsonProperty("lastName")]
        public string LastName;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("phone")]
        public string Phone;

        [JsonProperty("referrer")]
        public object Referrer;

        [JsonProperty("sex")]
        public int Sex;
    }
}
