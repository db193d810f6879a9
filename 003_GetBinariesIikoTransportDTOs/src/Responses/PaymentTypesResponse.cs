/*
 * Payment type catalogue reply. Each payment type carries a code, flags, applicable campaign ids
 * and the terminal groups it belongs to; the correlation id is inherited.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class PaymentTypesResponse : Response
    {
        /// <summary>
        /// The property is named PaymentTypesList, while the JSON key is "paymentTypes".
        /// </summary>
        [JsonProperty(PropertyName = "paymentTypes")]
        public List<PaymentType> PaymentTypesList { get; set; }
    }

    public class PaymentType
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }

        [JsonProperty(PropertyName = "combinable")]
        public bool Combinable { get; set; }

        [JsonProperty(PropertyName = "externalRevision")]
        public int ExternalRevision { get; set; }

        [JsonProperty(PropertyName = "applicableMarketingCampaigns")]
        public List<Guid> ApplicableMarketingCampaigns { get; set; }

        /// <summary>
        /// Nothing here filters on isDeleted; callers skip such entries themselves if needed.
        /// </summary>
        [JsonProperty(PropertyName = "isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty(PropertyName = "printCheque")]
        public bool PrintCheque { get; set; }

        /// <summary>
        /// Processing type and kind are plain strings, not enums, so unexpected values deserialize
        /// without error.
        /// </summary>
        [JsonProperty(PropertyName = "paymentProcessingType")]
        public string PaymentProcessingType { get; set; }

        [JsonProperty(PropertyName = "paymentTypeKind")]
        public string PaymentTypeKind { get; set; }

        [JsonProperty(PropertyName = "terminalGroups")]
        public List<TerminalGroup> TerminalGroups { get; set; }
    }

    /// <summary>
    /// Terminal group entry nested in a payment type.
    /// </summary>
    public class TerminalGroup
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// OrganizationId is a string here, unlike the Guid organization ids in requests, so
        /// comparing them needs a conversion.
        /// </summary>
        [JsonProperty(PropertyName = "organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }
    }
}
