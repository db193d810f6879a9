/*
 * Builds the JSON address of a delivery order from the point-of-sale delivery data. The
 * constructor picks between two layouts, and every part falls back to a fixed default when the
 * order leaves it blank. Equality compares Address, House and Flat as ordinal strings.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class FxAddress : IEquatable<FxAddress>
    {
        [JsonProperty("address")]
        public string Address { get; set; }
        

        [JsonProperty("house")]
        public string House { get; set; }

        [JsonProperty("flat")]
        public string Flat { get; set; }


        public FxAddress() { }

        public FxAddress(IDeliveryOrder deliveryOrder)
        {
            if ((!string.IsNullOrEmpty(deliveryOrder.Address?.AdditionalInfo)) && (deliveryOrder.Address?.Street?.Name == "----------"))
            {
                Address = deliveryOrder.Address.AdditionalInfo;
                House = deliveryOrder.Address.House;
                // Here House is copied as it is and may be null or empty, while Flat still falls
                // back to "000".
                Flat = string.IsNullOrEmpty(deliveryOrder.Address?.Flat) ? "000" : deliveryOrder.Address.Flat;
            }
            else
            {
                // This branch composes "г. City, ул. Street" and uses defaults for every missing
                // part. For example, with no city, street "Main", an empty house and flat "5", the
                // result is Address "г. " plus the default city plus ", ул. Main", House "000" and
                // Flat "5".
                string flatOrder = string.IsNullOrEmpty(deliveryOrder.Address?.Flat) ? "000" : deliveryOrder.Address.Flat;
                string houseOrder = string.IsNullOrEmpty(deliveryOrder.Address?.House) ? "000" : deliveryOrder.Address.House;
                string cityOrder = string.IsNullOrEmpty(deliveryOrder.Address?.Street?.City?.Name) ? "Москва" : deliveryOrder.Address.Street.City.Name;
                string streetOrder = string.IsNullOrEmpty(deliveryOrder.Address?.Street?.Name) ? @"----------" : deliveryOrder.Address.Street.Name;
                Address = "г. " + cityOrder + ", " + "ул. " + streetOrder;
                House = houseOrder;
                Flat = flatOrder;
            }

        }


        public override bool Equals(object obj) => Equals(obj as FxAddress);
        public bool Equals(FxAddress other)
        {
            if (other is null) return false;
            return (Address.Equals(other.Address) &&
                    House.Equals(other.House) &&
                    Flat.Equals(other.Flat));
        }
    }
}
