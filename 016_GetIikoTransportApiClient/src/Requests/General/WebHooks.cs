/*
 * Defines the JSON shapes for webhook settings. WebHooksRequest carries the target URI, auth token
 * and filter for one organization, and WebHooksFilter groups the five per-event filters it embeds.
 * WebHooks uses the same three JSON names plus a correlation ID and an API login name. None of
 * these properties ignore nulls, so an unset filter or sub-filter follows the serializer's null
 * settings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.General
{
    public class WebHooks
    {
        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }
        [JsonProperty("apiLoginName")]
        public string ApiLoginName { get; set; }
        [JsonProperty("webHooksUri")]
        public string WebHooksUri { get; set; }
        [JsonProperty("authToken")]
        public string AuthToken { get; set; }
        [JsonProperty("webHooksFilter")]
        public WebHooksFilter Filter { get; set; }

    }
    
    /// <summary>
    /// The organization ID goes to the base constructor. The other three values are stored as
    /// given, with no checks on the URI, token or filter.
    /// </summary>
    public class WebHooksRequest : RequestSinglOrg
    {
        public WebHooksRequest(System.Guid organizationId, string uri, string authToken, WebHooksFilter filter) : base(organizationId)
        {
            WebHooksUri =  uri;
            AuthToken = authToken;
            Filter = filter;
        }

        [JsonProperty("webHooksUri")]
        public string WebHooksUri { get; set; }
        [JsonProperty("authToken")]
        public string AuthToken { get; set; }
        [JsonProperty("webHooksFilter")]
        public  WebHooksFilter Filter { get; set; }
    }

    /// <summary>
    /// Order and item statuses are free strings that are not checked here. Errors is a plain bool
    /// that defaults to false.
    /// </summary>
    public class DeliveryOrderFilter
    {
        [JsonProperty("orderStatuses")]
        public List<string> OrderStatuses { get; set; }
        [JsonProperty("itemStatuses")]
        public List<string> ItemStatuses { get; set; }
        [JsonProperty("errors")]
        public bool Errors { get; set; }
    }

    /// <summary>
    /// Holds a single updates flag, which is false unless set.
    /// </summary>
    public class PersonalShiftFilter
    {
        [JsonProperty("updates")]
        public bool Updates { get; set; }
    }

    public class ReserveFilter
    {
        [JsonProperty("updates")]
        public bool Updates { get; set; }
        [JsonProperty("errors")]
        public bool Errors { get; set; }
    }

    public class StopListUpdateFilter
    {
        [JsonProperty("updates")]
        public bool Updates { get; set; }
    }
    
    /// <summary>
    /// Uses the same three JSON keys as DeliveryOrderFilter and is embedded under tableOrderFilter.
    /// </summary>
    public class TableOrderFilter
    {
        [JsonProperty("orderStatuses")]
        public List<string> OrderStatuses { get; set; }
        [JsonProperty("itemStatuses")]
        public List<string> ItemStatuses { get; set; }
        [JsonProperty("errors")]
        public bool Errors { get; set; }
    }
    
    /// <summary>
    /// Each of the five filters is a separate object. A filter left null is not replaced with an
    /// empty one.
    /// </summary>
    public class WebHooksFilter
    {
        [JsonProperty("deliveryOrderFilter")]
        public DeliveryOrderFilter DeliveryOrderFilter { get; set; }
        [JsonProperty("tableOrderFilter")]
        public TableOrderFilter TableOrderFilter { get; set; }
        [JsonProperty("reserveFilter")]
        public ReserveFilter ReserveFilter { get; set; }
        [JsonProperty("stopListUpdateFilter")]
        public StopListUpdateFilter StopListUpdateFilter { get; set; }
        [JsonProperty("personalShiftFilter")]
        public PersonalShiftFilter PersonalShiftFilter { get; set; }
    }
}
