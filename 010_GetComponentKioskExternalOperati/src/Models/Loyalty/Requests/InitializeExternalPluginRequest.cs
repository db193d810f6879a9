/*
 * Immutable request sent at plugin initialization. It carries the minimal supported and actual
 * kiosk plugin versions, the order origin name and a payment type id. The properties have no
 * setters, so the JsonConstructor attribute makes Json.NET fill them through the constructor
 * parameters.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests;

public class InitializeExternalPluginRequest
{
    [JsonConstructor]
    public InitializeExternalPluginRequest(Version minimalSupportedKioskPluginVersion, Version kioskPluginVersion,
        string kioskPluginOrderOriginName, Guid kioskPaymentTypeId)
    {
        MinimalSupportedKioskPluginVersion = minimalSupportedKioskPluginVersion;
        KioskPluginVersion = kioskPluginVersion;
        KioskPluginOrderOriginName = kioskPluginOrderOriginName;
        KioskPaymentTypeId = kioskPaymentTypeId;
    }

    [JsonProperty("minimalSupportedKioskPluginVersion")]
    public Version MinimalSupportedKioskPluginVersion { get; }

    [JsonProperty("kioskPluginVersion")]
    public Version KioskPluginVersion { get; }

    [JsonProperty("kioskPluginOrderOriginName")]
    public string KioskPluginOrderOriginName { get; }

    [JsonProperty("kioskPaymentTypeId")]
    public Guid KioskPaymentTypeId { get; }
}
