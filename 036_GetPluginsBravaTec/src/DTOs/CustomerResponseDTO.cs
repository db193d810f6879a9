/*
 * Maps a customer lookup response to a list of CustomerInfo records. Each record holds contact and
 * registration data, custom and extended name/value fields, coupons and loyalty details. Dates,
 * ids and coupon flags stay as the strings the JSON holds, and gender stays an untyped object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class CustomerResponseDTO : ResponseDTO
    {
        [JsonProperty("customerDetails")]
        public List<CustomerInfo> CustomerDetails { get; set; }
    }

    public class Coupon
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("seriesId")]
        public string SeriesId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }

        [JsonProperty("validTill")]
        public string ValidTill { get; set; }

        /// <summary>
        /// Redeemed and SameUserMultipleRedeem are strings, not bools, so they keep whatever text
        /// the JSON sends.
        /// </summary>
        [JsonProperty("redeemed")]
        public string Redeemed { get; set; }

        [JsonProperty("sameUserMultipleRedeem")]
        public string SameUserMultipleRedeem { get; set; }
    }

    public class Coupons
    {
        /// <summary>
        /// The coupon list is nested under a coupon key inside coupons, which matches the JSON
        /// shape.
        /// </summary>
        [JsonProperty("coupon")]
        public List<Coupon> Coupon { get; set; }
    }

    public class CustomerInfo
    {
        [JsonProperty("customerFirstName")]
        public string CustomerFirstName { get; set; }

        [JsonProperty("customerLastName")]
        public string CustomerLastName { get; set; }

        [JsonProperty("contactNumber")]
        public string ContactNumber { get; set; }

        [JsonProperty("emailId")]
        public string EmailId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("registeredOn")]
        public string RegisteredOn { get; set; }

        [JsonProperty("lastUpdatedDate")]
        public string LastUpdatedDate { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        /// <summary>
        /// Typed as object, so any JSON value, whether a string, a number or null, deserializes
        /// without error.
        /// </summary>
        [JsonProperty("gender")]
        public object Gender { get; set; }

        [JsonProperty("registeredBy")]
        public string RegisteredBy { get; set; }

        [JsonProperty("registeredStore")]
        public string RegisteredStore { get; set; }

        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        /// <summary>
        /// This property has no JSON attribute and is computed on each read as last name, a space,
        /// then first name, for example "Smith John". A null part becomes empty text, so a missing
        /// first name leaves a trailing space.
        /// </summary>
        public string CustomerFullName => CustomerLastName + " " + CustomerFirstName;

        [JsonProperty("customFields")]
        public CustomFields CustomFields { get; set; }

        [JsonProperty("extendedDetails")]
        public ExtendedDetails ExtendedDetails { get; set; }

        [JsonProperty("coupons")]
        public Coupons Coupons { get; set; }

        [JsonProperty("loyaltyDetails")]
        public List<LoyaltyDetail> LoyaltyDetails { get; set; }
    }

    /// <summary>
    /// CustomFields and ExtendedDetails have the same shape: a list of name/value Field entries
    /// under field. Field is the same type that OrderRequestDTO sends as an extended field.
    /// </summary>
    public class CustomFields
    {
        [JsonProperty("field")]
        public List<Field> Field { get; set; }
    }

    public class ExtendedDetails
    {
        [JsonProperty("field")]
        public List<Field> Field { get; set; }
    }

    public class Field
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Point totals are doubles, while lifetime purchases is an int count.
    /// </summary>
    public class LoyaltyDetail
    {
        [JsonProperty("lifetimePoints")]
        public double LifetimePoints { get; set; }

        [JsonProperty("lifetimePurchases")]
        public int LifetimePurchases { get; set; }

        [JsonProperty("loyaltyPoints")]
        public double LoyaltyPoints { get; set; }

        [JsonProperty("currentSlab")]
        public string CurrentSlab { get; set; }
    }
}
