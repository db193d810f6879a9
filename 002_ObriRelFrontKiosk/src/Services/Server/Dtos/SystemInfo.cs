using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Services.Server.Dtos;

/// <summary>
/// The plugin's state for the HTTP side: version, server address, connected kiosks.
/// </summary>
public class SystemInfo
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("host")]
    public string Host { get; set; }

    [JsonProperty("port")]
    public int Port { get; set; }

    [JsonProperty("kiosks")]
    public List<string> Kiosks { get; set; } = new List<string>();
}

/// <summary>
/// A kiosk order as the HTTP side lists it.
/// </summary>
public class Order
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("number")]
    public int Number { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("sum")]
    public decimal Sum { get; set; }
}
