using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Информация о лояльности
    /// </summary>
    public class LoyaltyInfo
    {
        /// <summary>
        /// Дисконтная карта
        /// </summary>
        [JsonProperty("coupon")]
        public string Coupon { get; set; }
        
        /// <summary>
        /// Активные акции (Id активных акций)
        /// </summary>
        [JsonProperty("applicableManualConditions")]
        public List<Guid> ApplicableManualConditions {get; set;}

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LoyaltyInfo()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="coupon"> Дисконтная карта </param>
        /// <param name="applicableManualConditions"> Активные акции (Id активных акций) </param>
        public LoyaltyInfo(string coupon, List<Guid> applicableManualConditions)
        {
            // Both values are written to JSON even when null, because these properties do not
            // ignore nulls.
            Coupon = coupon;
            // The list is kept by reference, so later changes the caller makes to it also change
            // what gets serialized.
            ApplicableManualConditions = applicableManualConditions;
        }
    }
}
