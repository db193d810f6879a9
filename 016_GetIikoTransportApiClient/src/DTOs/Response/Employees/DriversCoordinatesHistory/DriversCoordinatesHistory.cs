using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Employees.DriversCoordinatesHistory
{
    /// <summary>
    /// История координат курьеров
    /// </summary>
    public class CourierLocation
    {
        /// <summary>
        /// Идентификатор запрошенной организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        /// <summary>
        /// Список курьеров с их координатами
        /// </summary>
        [JsonProperty("items")]
        public List<Item> Items;
    }

    /// <summary>
    /// Координаты курьера
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Идентификатор курьера
        /// </summary>
        [JsonProperty("courierId")]
        public Guid CourierId;
        /// <summary>
        /// Коллекция координат
        /// </summary>
        [JsonProperty("locations")]
        public List<Location> Locations;
    }

    /// <summary>
    /// Координаты
    /// </summary>
    public class Location
    {
        /// <summary>
        /// Широта
        /// </summary>
        [JsonProperty("latitude")]
        public decimal Latitude;
        /// <summary>
        /// Долгота
        /// </summary>
        [JsonProperty("longitude")]
        public decimal Longitude;
        /// <summary>
        /// TimeStamp контрольной точки
        /// </summary>
        [JsonProperty("serverTimestamp")]
        public long ServerTimestamp;
    }
}
