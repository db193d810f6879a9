/*
 * Login body for the wallet service. Every field is read from application settings or the clock
 * each time it is serialized, so a settings change applies to the next request.
 */
using System;
using Get.Plugins.BravaTec.Properties;
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class WalletsAuthRequestDTO
    {
        [Newtonsoft.Json.JsonProperty("terminalId")]
        public string TerminalId => Settings.Default.Wallets_TerminalId;

        [Newtonsoft.Json.JsonProperty("userName")]
        public string UserName => Settings.Default.Wallets_User;

        [Newtonsoft.Json.JsonProperty("password")]
        public string Password => Settings.Default.Wallets_Pass;

        /// <summary>
        /// Local time at the moment of serialization, in yyyy-MM-dd HH:mm:ss form.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dateAtClient")]
        public string DateAtClient => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// The forwarding fields are left out of the JSON when their setting is null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("forwardingEntityId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ForwardingEntityId => Settings.Default.Wallets_ForwardingEntityId;

        [Newtonsoft.Json.JsonProperty("forwardingEntityPassword", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ForwardingEntityPassword => Settings.Default.Wallets_ForwardingEntityPassword;
    }
}
