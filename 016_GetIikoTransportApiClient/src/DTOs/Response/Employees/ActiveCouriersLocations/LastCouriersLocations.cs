using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Employees.ActiveCouriersLocations
{
    /// <summary>
    /// Latest known position of each active courier in the requested organization.
    /// </summary>
    public class ActiveCourierLocation
    {
        /// <summary>
        /// Идентификатор запрошенной организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        /// <summary>
        /// Список курьеров
        /// </summary>
        [JsonProperty("items")]
        public List<Item> Items;
    }

    /// <summary>
    /// One courier's last active location. Latitude, longitude and time are each nullable and
    /// omitted when absent, so any of them can be missing independently.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Идентификатор курьера
        /// </summary>
        [JsonProperty("courierId")]
        public Guid CourierId;
        /// <summary>
        /// Широта последней активной геопозиции курьера
        /// </summary>
        [JsonProperty("lastActiveLatitude", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? LastActiveLatitude;
        /// <summary>
        /// Долгота последней активной геопозиции курьера
        /// </summary>
        [JsonProperty("lastActiveLongitude", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? LastActiveLongitude;
        /// <summary>
        /// Время последней активной геопозиции
        /// </summary>
        [JsonProperty("lastActiveClientDate", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastActiveClientDate;
    }
}
