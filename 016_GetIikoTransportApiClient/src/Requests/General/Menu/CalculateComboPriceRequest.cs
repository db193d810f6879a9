/*
 * Builds the JSON body for a combo price calculation in one organization, sending the given combo
 * entries under items exactly as passed.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Menu.CalculateComboPrice;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class CalculateComboPriceRequest : RequestSinglOrg
    {
        [JsonProperty("items")]
        public List<CalculateComboPrice> Items;
        public CalculateComboPriceRequest(Guid organizationId, List<CalculateComboPrice> items) : base(organizationId) {
            Items = items;
        }
    }
}
