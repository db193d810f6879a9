/*
 * Waiter loyalty response; the controller sends an empty wallet list and no SKUs, so SKUs are
 * omitted.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.QualityMark.WaiterApi.Models
{

    public class LoyalityResponse
    {
        [JsonProperty("ProductSKUs", NullValueHandling = NullValueHandling.Ignore)]
        public IList<string> ProductSKUs { get; set; }

        [JsonProperty("UserWallets")]
        public IList<UserWallet> UserWallets { get; set; }
    }
}
