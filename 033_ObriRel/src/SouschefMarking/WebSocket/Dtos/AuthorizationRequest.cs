/*
 * JSON authorization payload that identifies the host terminal by id and name, with the plugin's
 * class name sent as pluginName.
 */
using System;
using System.Text.Json.Serialization;
using Resto.Front.Api.Data.Organization;

namespace ObriRel.SouschefMarking.WebSocket.Dtos
{
    public class AuthorizationRequest
    {
        [JsonPropertyName("terminalId")]
        public Guid Id { get; private set; }
        
        [JsonPropertyName("terminalName")]
        public string Name { get; private set; }
        
        [JsonPropertyName("pluginName")]
        public string PluginName => nameof(SouchefMarkingPlugin);

        public AuthorizationRequest(ITerminal terminal)
        {
            Id = terminal.Id;
            Name = terminal.Name;
        }
    }
}
