/*
 * Turns a phone number or card number into the guest's wallet balances through one shared
 * TransportApiClient. The client is built from TransportApiKey and TransportAddress when Instance
 * is first read. GetGuestInfo blocks on the async call, so callers stay synchronous.
 */
using System;
using Get.IikoTransportApiClient;
using Resto.Front.Api;
using SymeVo.Veltetec.Dtos;
using SymeVo.Veltetec.Properties;

namespace SymeVo.Veltetec.ApiClients
{
    /// <summary>Looks a guest's wallets up in the cloud loyalty API (016's TransportApiClient).</summary>
    public class IikoTrnApiClient
    {
        /// <summary>
        /// Lazy defers construction until the first read of Instance, and its default mode runs the
        /// factory only once, even under concurrent access.
        /// </summary>
        private static readonly Lazy<IikoTrnApiClient> _instance = new Lazy<IikoTrnApiClient>(() => new IikoTrnApiClient());
        public static IikoTrnApiClient Instance => _instance.Value;

        private readonly TransportApiClient _client = new TransportApiClient(Settings.Default.TransportApiKey, Settings.Default.TransportAddress);

        /// <summary>The guest's wallets, or null when there is no identifier or no such guest.</summary>
        public GuestInfoResponceDto GetGuestInfo(string identifier, GuestRequestSearchType searchType)
        {
            if (string.IsNullOrEmpty(identifier)) return null;
            try
            {
                // Only Phone maps to "phone"; CardNumber, or any other value, is sent as
                // "cardNumber".
                var type = searchType == GuestRequestSearchType.Phone ? "phone" : "cardNumber";
                // Guid.Parse throws when TransportOrgId is not a valid Guid. GetResult rethrows
                // the call's own exception rather than an AggregateException.
                var info = _client.GetCustomerInfo(Guid.Parse(Settings.Default.TransportOrgId), type, identifier).GetAwaiter().GetResult();
                return info == null ? null : new GuestInfoResponceDto { WalletBalances = info.WalletBalances };
            }
            catch (Exception e)
            {
                // Every exception, whether a bad org id, a network failure or an API error, is
                // logged as "not found" and turned into null, so callers can't tell a failure from
                // an unknown guest.
                PluginContext.Log.Warn($"Guest {identifier} ({searchType}) not found: {e.Message}");
                return null;
            }
        }
    }
}
