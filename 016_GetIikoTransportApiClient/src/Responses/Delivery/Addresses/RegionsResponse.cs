using Get.IikoTransportApiClient.DTOs.Response.Delivery.Addresses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.Addresses
{
	/// <summary>
	/// Regions come grouped by organization, with one Regions entry per organization and its own
	/// item list.
	/// </summary>
	public class RegionsResponse : Response
	{
        /// <summary>
        /// Регионы по всем организациям
        /// </summary>
        [JsonProperty("regions")]
        public List<Regions> Regions;
    }

    /// <summary>
    /// OrganizationId is a Guid here, so a value that is not a valid Guid fails deserialization.
    /// </summary>
    public class Regions
    {
        /// <summary>
        /// ID организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Коллекция регионов.
        /// </summary>
        [JsonProperty("items")]
        public List<Region> Items;
    }
}
