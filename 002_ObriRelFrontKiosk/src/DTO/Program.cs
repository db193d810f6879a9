/*
 * JSON shape of one program: identity, active flag, service period, wallet id, welcome bonus
 * settings, an exchange-rate flag, the marketing campaigns it runs, and the organizations it
 * applies to as string ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    public class Program
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// ServiceFrom and ServiceTo stay strings; no date parsing happens during deserialization.
        /// </summary>
        [JsonProperty("serviceFrom")]
        public string ServiceFrom { get; set; }
        [JsonProperty("serviceTo")]
        public string ServiceTo { get; set; }
        [JsonProperty("notifyAboutBalanceChanges")]
        public bool NotifyAboutBalanceChanges { get; set; }
        /// <summary>
        /// ProgramType and TemplateType arrive as plain integers with no mapping defined here.
        /// </summary>
        [JsonProperty("programType")]
        public int ProgramType { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("walletId")]
        public string WalletId { get; set; }
        [JsonProperty("marketingCampaigns")]
        public List<MarketingCampaign> MarketingCampaigns { get; set; }
        [JsonProperty("appliedOrganizations")]
        public List<string> AppliedOrganizations { get; set; }
        [JsonProperty("templateType")]
        public int TemplateType { get; set; }
        [JsonProperty("hasWelcomeBonus")]
        public bool HasWelcomeBonus { get; set; }
        [JsonProperty("welcomeBonusSum")]
        public decimal WelcomeBonusSum { get; set; }
        [JsonProperty("isExchangeRateEnabled")]
        public bool IsExchangeRateEnabled { get; set; }
    }
}
