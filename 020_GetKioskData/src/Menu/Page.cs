/*
 * Page identifiers; StringEnumConverter writes each member's EnumMember value instead of its C#
 * name or number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Get.KioskData.Menu
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Page
    {
        [EnumMember(Value = "locatorPage")]
        LocatorPage = 0,
        [EnumMember(Value = "orderNumberPage")]
        OrderNumberPage = 1,
        [EnumMember(Value = "notChosen")]
        NotChosen = 2,
        /// <summary>
        /// Renaming a member leaves its JSON text unchanged while its EnumMember value stays the
        /// same.
        /// </summary>
        [EnumMember(Value = "cat")]
        Cat = 3,
        [EnumMember(Value = "card")]
        Card = 4
    }
}
