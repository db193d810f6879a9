/*
 * Operation actions a request can ask for, serialized through UniversalEnumConverter.
 */
using Get.KioskData.Converters;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Services.Server.Dtos;

[JsonConverter(typeof(UniversalEnumConverter<ActionTypes>))]
public enum ActionTypes
{
    RebootPlugin,
    UpdateMenu,
    UpdateSettings,
}
