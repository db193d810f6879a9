/*
 * Loads a JSON map from order-type ids to token strings out of tokensConfig.json in the plugin
 * configs directory, and serves tokens from that map through static methods. Initialize must run
 * first: it reads the file, or creates it with a placeholder entry when it is absent, and shows an
 * error message in the front when the file is missing or unconfigured. It also logs the id and
 * name of each active order type. GetToken and GetDefaultToken read only the in-memory map.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SymeVo.FensaRix
{
    public class TokensConfigManager
    {
        /// <summary>
        /// Computed once, when the class is first used, so PluginContext must already be available
        /// at that point.
        /// </summary>
        private static readonly string _tokensConfigPath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "tokensConfig.json");

        private static Dictionary<Guid, string> _orderTypeTokens = new Dictionary<Guid, string>();

        private static List<IOrderType> _orderTypes;

        public static bool Initialize()
        {
            try
            {
                PluginContext.Log.Info("Order types config full file name: " + _tokensConfigPath);
                if (File.Exists(_tokensConfigPath))
                {
                    var configJson = File.ReadAllText(_tokensConfigPath);
                    var orderTypeTokens = JsonConvert.DeserializeObject<Dictionary<Guid, string>>(configJson);
                    // A file that holds JSON null, an empty object, or only the placeholder entry
                    // (Guid.Empty mapped to "token") counts as unconfigured: an error is shown and
                    // no tokens are loaded.
                    if (orderTypeTokens == null || orderTypeTokens.Count == 0 || (orderTypeTokens.Count == 1 && orderTypeTokens.ContainsKey(Guid.Empty) &&
                              orderTypeTokens[Guid.Empty] == "token"))
                    {
                        PluginContext.Log.Error("You need to configure the configuration file at " + _tokensConfigPath);
                        PluginContext.Operations.AddErrorMessage(
                            string.Format(Properties.Resources.Error_ConfigurationFileInvalid, _tokensConfigPath), "FensaRix");
                    }
                    else
                    {
                        // Entries are merged by key into the existing map, so a repeated
                        // Initialize overwrites matching ids and keeps entries that are no longer
                        // in the file.
                        foreach (var configOrderType in orderTypeTokens)
                        {
                            _orderTypeTokens[configOrderType.Key] = configOrderType.Value;
                        }
                    }
                }
                else
                {
                    PluginContext.Log.Error("You need to configure the configuration file at " + _tokensConfigPath);
                    PluginContext.Operations.AddErrorMessage(
                        string.Format(Properties.Resources.Error_ConfigurationFileInvalid, _tokensConfigPath), "FensaRix");
                    // The placeholder is also kept in memory, so after this branch GetDefaultToken
                    // returns "token", and so does GetToken(Guid.Empty).
                    _orderTypeTokens = new Dictionary<Guid, string> { { Guid.Empty, "token" } };
                    File.WriteAllText(_tokensConfigPath, JsonConvert.SerializeObject(_orderTypeTokens, Formatting.Indented));
                }

                LogActiveOrderTypes();
                return true;
            }
            catch (Exception ex)
            {
                // Read, parse and write failures, such as a key that isn't a Guid, end here with
                // false; an unconfigured file still returns true.
                PluginContext.Log.Error(ex.Message);
                return false;
            }
        }

        private static void LogActiveOrderTypes()
        {
            _orderTypes = PluginContext.Operations.GetOrderTypes().Where(i => i.IsActive).ToList();
            var message = "=========== ORDER TYPES ===========";
            foreach (var orderType in _orderTypes)
            {
                message += $"\n{orderType.Id} : {orderType.Name}";
            }
            PluginContext.Log.Info(message);
        }

        public static string GetToken(Guid orderTypeId)
        {
            // An unknown order-type id yields an empty string, not null.
            if (!_orderTypeTokens.TryGetValue(orderTypeId, out var token))
            {
                return string.Empty;
            }

            return token;
        }

        /// <summary>
        /// Takes the first value the dictionary enumerates, or an empty string when the map has no
        /// entries.
        /// </summary>
        public static string GetDefaultToken() => _orderTypeTokens?.Values.FirstOrDefault() ?? string.Empty;
    }
}
