/*
 * Defines the JSON body for creating a customer, the response that carries the new id, and two
 * enums for sex and consent. Only phone and name come through the constructor; other fields are
 * set afterward or keep their defaults. The organization id is read from application settings each
 * time it is read, not stored in the object.
 */
using ObriRel.Front.IIkoCard5.Properties;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Organization;
using System;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class CreateCustomerTrnRequest
    {
        public CreateCustomerTrnRequest(string phone, string name)
        {
            Phone = phone;
            Name = name;
        }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("cardTrack")]
        public string CardTrack { get; set; }
        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("middleName")]
        public string MiddleName { get; set; }
        [JsonProperty("surName")]
        public string SurName { get; set; }
        [JsonProperty("birthday")]
        public string Birthday { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// Newtonsoft writes enums as numbers by default, so an unset value goes out as 0
        /// (NotSpecified); ConsentStatus likewise defaults to 0 (Unknown).
        /// </summary>
        [JsonProperty("sex")]
        public Sex Sex { get; set; }
        [JsonProperty("consentStatus")]
        public ConsentStatus ConsentStatus { get; set; }
        [JsonProperty("shouldReceivePromoActionsInfo")]
        public bool ShouldReceivePromoActionsInfo { get; set; }
        [JsonProperty("referrerId")]
        public string ReferrerId { get; set; }
        [JsonProperty("userData")]
        public string UserData { get; set; }
        /// <summary>
        /// Getter-only, so callers cannot override it; every serialized request takes the current
        /// Settings.Default value.
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId => Settings.Default.OrganizationId;
    }

    public class CreateCustomerTrnResponse
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }

    public enum Sex
    {
        NotSpecified,
        Male,
        Female
    }

    public enum ConsentStatus
    {
        Unknown,
        Given,
        Revoked
    }
}
