/*
 * JSON shape of a marketing campaign: identity, active flag, a validity period kept as strings,
 * and its action-condition bindings split into three lists by kind (order, periodic, overdraft),
 * each binding type having the same fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    public class MarketingCampaign
    {
        [JsonProperty("id")]
        public System.Guid Id { get; set; }
        [JsonProperty("programId")]
        public string ProgramId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("periodFrom")]
        public string PeriodFrom { get; set; }
        [JsonProperty("periodTo")]
        public string PeriodTo { get; set; }
        /// <summary>
        /// Any of the three binding lists is null when its key is absent from the JSON, since none
        /// has an initializer.
        /// </summary>
        [JsonProperty("orderActionConditionBindings")]
        public List<OrderActionConditionBinding> OrderActionConditionBindings { get; set; }
        [JsonProperty("periodicActionConditionBindings")]
        public List<PeriodicActionConditionBinding> PeriodicActionConditionBindings { get; set; }
        [JsonProperty("overdraftActionConditionBindings")]
        public List<OverdraftActionConditionBinding> OverdraftActionConditionBindings { get; set; }
    }
}
