/*
 * Describes a customer as read from, or sent in, order JSON, along with the nested records that
 * explain how an item was deleted. Null members of CustomerInfo are skipped when it is serialized.
 * Because of that, the id-only and id-plus-phone constructors produce a payload that carries just
 * those fields. Order builds its Customer through the id-only constructor. When Order is built
 * from an OrderInfo, any item with a non-null Deleted is treated as removed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    /// <summary>
    /// Id is a non-nullable Guid, so it is always written. Every other member appears only when it
    /// has been set.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CustomerInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("referrerId")]
        public Guid? ReferrerId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("surname")]
        public string Surname { get; set; }
        [JsonProperty("middleName")]
        public string MiddleName { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("cultureName")]
        public string CultureName { get; set; }
        [JsonProperty("birthday")]
        public string Birthday { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// Sex and ConsentStatus are sent as raw integers; no enum maps their values here.
        /// </summary>
        [JsonProperty("sex")]
        public int? Sex { get; set; }
        [JsonProperty("consentStatus")]
        public int? ConsentStatus { get; set; }
        [JsonProperty("anonymized")]
        public bool? Anonymized { get; set; }
        [JsonProperty("cards")]
        public List<Card> Cards { get; set; }
        /// <summary>
        /// Categories, UserData and the four consent and processing members are typed as object.
        /// Newtonsoft.Json therefore keeps them in its loosely typed form rather than parsing them
        /// into a model, and writes them back in that form.
        /// </summary>
        [JsonProperty("categories")]
        public List<object> Categories { get; set; }
        [JsonProperty("walletBalances")]
        public List<WalletBalance> WalletBalances { get; set; }
        [JsonProperty("userData")]
        public object UserData { get; set; }
        [JsonProperty("shouldReceivePromoActionsInfo")]
        public bool? ShouldReceivePromoActionsInfo { get; set; }
        [JsonProperty("shouldReceiveLoyaltyInfo")]
        public bool? ShouldReceiveLoyaltyInfo { get; set; }
        [JsonProperty("shouldReceiveOrderStatusInfo")]
        public bool? ShouldReceiveOrderStatusInfo { get; set; }
        [JsonProperty("personalDataConsentFrom")]
        public object PersonalDataConsentFrom { get; set; }
        [JsonProperty("personalDataConsentTo")]
        public object PersonalDataConsentTo { get; set; }
        [JsonProperty("personalDataProcessingFrom")]
        public object PersonalDataProcessingFrom { get; set; }
        [JsonProperty("personalDataProcessingTo")]
        public object PersonalDataProcessingTo { get; set; }
        [JsonProperty("isDeleted")]
        public bool? IsDeleted { get; set; }

        public CustomerInfo()
        {

        }

        /// <summary>
        /// Builds a reference to a known customer by id only. Every other member is set to null, so
        /// the serialized customer contains just the id.
        /// </summary>
        public CustomerInfo(Guid customerId)
        {
            Id = customerId;
            Phone = null;
            ReferrerId = null;
            Name = null;
            Surname = null;
            MiddleName = null;
            Comment = null;
            Phone = null;
            CultureName = null;
            Birthday = null;
            Email = null;
            Sex = null;
            ConsentStatus = null;
            Anonymized = null;
            Cards = null;
            Categories = null;
            WalletBalances = null;
            UserData = null;
            ShouldReceivePromoActionsInfo = null;
            ShouldReceiveLoyaltyInfo = null;
            ShouldReceiveOrderStatusInfo = null;
            PersonalDataConsentFrom = null;
            PersonalDataConsentTo = null;
            PersonalDataProcessingFrom = null;
            PersonalDataProcessingTo = null;
            IsDeleted = null;
        }

        /// <summary>
        /// Same as the id-only constructor but also sends the phone. A null phone is simply omitted
        /// from the JSON.
        /// </summary>
        public CustomerInfo(Guid customerId, string phone)
        {
            Id = customerId;
            Phone = phone;
            ReferrerId = null;
            Name = null;
            Surname = null;
            MiddleName = null;
            Comment = null;
            CultureName = null;
            Birthday = null;
            Email = null;
            Sex = null;
            ConsentStatus = null;
            Anonymized = null;
            Cards = null;
            Categories = null;
            WalletBalances = null;
            UserData = null;
            ShouldReceivePromoActionsInfo = null;
            ShouldReceiveLoyaltyInfo = null;
            ShouldReceiveOrderStatusInfo = null;
            PersonalDataConsentFrom = null;
            PersonalDataConsentTo = null;
            PersonalDataProcessingFrom = null;
            PersonalDataProcessingTo = null;
            IsDeleted = null;
        }
    }

    /// <summary>
    /// Wraps the deletion details of an order item. No null-skipping attribute is set here, so a
    /// null deletionMethod is written as JSON null.
    /// </summary>
    public class DeletedInfo
    {

        [JsonProperty("deletionMethod")]
        public DeletionMethod deletionMethod { get; set; }
    }

    /// <summary>
    /// Records how an item was removed: an id, a free-text comment and the removal type.
    /// </summary>
    public class DeletionMethod
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("removalType")]
        public RemovalType RemovalType { get; set; }
    }

    /// <summary>
    /// Identifies a removal type by id and name.
    /// </summary>
    public class RemovalType
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
    

}
