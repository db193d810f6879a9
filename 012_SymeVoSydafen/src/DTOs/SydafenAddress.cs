/*
 * Builds the address serialized to JSON from a delivery order and compares addresses by value. The
 * order constructor picks one of two shapes. If the order sits on the plugin's default delivery
 * street and has additional info, that free text becomes the full address. Otherwise it composes a
 * "г. city, ул. street" string and fills empty parts with placeholders.
 */
namespace SymeVo.Sydafen.DTOs
{
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Orders;

    public class SydafenAddress : System.IEquatable<SydafenAddress>
    {
        /// <summary>
        /// Полный адрес
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Дом
        /// </summary>
        [JsonProperty("house")]
        public string House { get; set; }

        /// <summary>
        /// Офис/Квартира
        /// </summary>
        [JsonProperty("flat")]
        public string Flat { get; set; }

        public SydafenAddress()
        {
        }

        public SydafenAddress(IDeliveryOrder deliveryOrder)
        {
            // This branch needs both non-empty additional info and a street name equal to
            // SydafenPlugin.DefaultDeliveryStreet. Here House is copied unchanged, so it can stay
            // null or empty, unlike in the composed branch.
            if (!string.IsNullOrEmpty(deliveryOrder.Address?.AdditionalInfo) &&
                deliveryOrder.Address?.Street?.Name == SydafenPlugin.DefaultDeliveryStreet)
            {
                Address = deliveryOrder.Address.AdditionalInfo;
                House = deliveryOrder.Address.House;
                Flat = string.IsNullOrEmpty(deliveryOrder.Address?.Flat) ? "000" : deliveryOrder.Address.Flat;
                return;
            }

            // Every step reads through ?., so a null Address still gives a full result. An empty
            // flat or house becomes "000", an empty city becomes Москва, and an empty street
            // becomes the default delivery street. For example, a null Address yields "г. Москва,
            // ул. " followed by the default street, with House "000" and Flat "000".
            var flat = string.IsNullOrEmpty(deliveryOrder.Address?.Flat) ? "000" : deliveryOrder.Address.Flat;
            var house = string.IsNullOrEmpty(deliveryOrder.Address?.House) ? "000" : deliveryOrder.Address.House;
            var city = string.IsNullOrEmpty(deliveryOrder.Address?.Street?.City?.Name)
                ? "Москва"
                : deliveryOrder.Address.Street.City.Name;
            var street = string.IsNullOrEmpty(deliveryOrder.Address?.Street?.Name)
                ? SydafenPlugin.DefaultDeliveryStreet
                : deliveryOrder.Address.Street.Name;

            Address = $"г. {city}, ул. {street}";
            House = house;
            Flat = flat;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SydafenAddress);
        }

        public bool Equals(SydafenAddress other)
        {
            if (other == null)
            {
                return false;
            }

            // The static string.Equals treats two nulls as equal and never throws, so any of the
            // three parts may be null.
            return string.Equals(Address, other.Address) &&
                   string.Equals(House, other.House) &&
                   string.Equals(Flat, other.Flat);
        }
    }
}
