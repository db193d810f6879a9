/*
 * Turns an iikoTransport webhook payload into an UpdateEvent whose EventInfo holds a concrete
 * class chosen by the eventType string. The attribute on UpdateEvent routes its deserialization
 * through UpdateEventConverter.ReadJson, which picks the eventInfo type and then copies the
 * envelope fields by hand.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Get.IikoTransportApiClient.WebhookUpdate
{
    // Класс события Обновления iikoTransport
    [JsonConverter(typeof(UpdateEventConverter))]
    public class UpdateEvent
    {
        [JsonProperty("eventType")]
        public string EventType { get; set; }

        [JsonProperty("eventTime")]
        public string EventTime { get; set; }
	
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
	
        [JsonProperty("correlationId")]
        public Guid CorrelationId { get; set; }
	
        /// <summary>
        /// Declared as an interface, so Newtonsoft cannot build it without the converter; after
        /// reading it holds a DeliveryOrderEvent, DeliveryOrderErrorEvent or PersonalSessionEvent.
        /// </summary>
        [JsonProperty("eventInfo")]
        public IEventInfo EventInfo { get; set; } // Информация о событии 
    }


    // Класса для конвертации свойств события и события обновления iikoTransport из JSON
    public class UpdateEventConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UpdateEvent);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole object first because eventType must be known before eventInfo can be
            // read, whatever order the keys arrive in.
            var jsonObject = JObject.Load(reader);
            var eventTypeName = jsonObject["eventType"].Value<string>();

            IEventInfo eventInfo;
            // For example eventType "PersonalShift" with eventInfo {"opened": true} yields a
            // PersonalSessionEvent whose IsSessionOpened is true.
            switch (eventTypeName)
            {
                case "DeliveryOrderUpdate":
                    eventInfo = jsonObject["eventInfo"].ToObject<DeliveryOrderEvent>();
                    break;

                case "DeliveryOrderError":
                    eventInfo = jsonObject["eventInfo"].ToObject<DeliveryOrderErrorEvent>();
                    break;

                case "PersonalShift":
                    eventInfo = jsonObject["eventInfo"].ToObject<PersonalSessionEvent>();
                    break;

                // Заглушки на остальные типы событий
                case "ReserveUpdate":
                case "ReserveError":
                case "TableOrderUpdate":
                case "TableOrderError":
                case "StopListUpdate":
                // The listed types share this branch, so they and any unknown type throw
                // NotSupportedException and the whole update fails to deserialize.
                default:
                    throw new NotSupportedException($"Unknown event type: {eventTypeName}");
            }

            // Guid.Parse throws FormatException if either id is not a valid GUID string.
            var organizationId = jsonObject["organizationId"].Value<string>();
            var correlationId = jsonObject["correlationId"].Value<string>();
            var updateEvent = new UpdateEvent
            {
                EventType = eventTypeName,
                EventTime = jsonObject["eventTime"].Value<string>(), 
                OrganizationId = Guid.Parse(organizationId), 
                CorrelationId = Guid.Parse(correlationId),
                EventInfo = eventInfo,
            };

            return updateEvent;
        }

        /// <summary>
        /// Returning false makes Newtonsoft serialize UpdateEvent with its default contract instead
        /// of calling WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
