using Get.IikoTransportApiClient.DTOs.Response.Delivery.Addresses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.Addresses
{
	/// <summary>
	/// Cities come grouped by organization, with one Cities entry per organization and its own item
	/// list.
	/// </summary>
	public class CitiesResponse : Response
	{
        /// <summary>
        /// Города по всем организациям
        /// </summary>
        [JsonProperty("cities")]
        public List<Cities> ListCities;
    }

    /// <summary>
    /// One organization's group of cities. OrganizationId is kept as a string, unlike Regions.
    /// </summary>
    public class Cities 
    {
        /// <summary>
        /// ID организации
        /// </summary>
        [JsonProperty("organizationId")]
        public string OrganizationId;

        /// <summary>
        /// Коллекция городов.
        /// </summary>
        [JsonProperty("items")]
        public List<City> Items;
    }
}
