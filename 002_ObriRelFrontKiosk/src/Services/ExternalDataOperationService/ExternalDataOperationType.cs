/*
 * Kinds of external data operation, serialized as strings; EnumMember makes Gtins travel as
 * "gtins".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObriRel.Front.Kiosk.Services.ExternalDataOperationService
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExternalDataOperationType
    {
        [EnumMember(Value = "gtins")]
        Gtins = 1,
    }
}
