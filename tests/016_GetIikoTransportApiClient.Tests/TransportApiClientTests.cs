/*
 * Tests the transport client against the loopback cloud service. The shared static
 * IikoLoyaltyStore is reset before each test, and every TransportError event is collected into
 * _errors. One test checks that the client fetches a new access token when the server forgets the
 * old one. The other checks that server errors and an unreachable server both raise the event and
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Get.IikoTransportApiClient;
using Get.IikoTransportApiClient.Enums;
using Get.IikoTransportApiClient.Handlers;
using RemoteServices;
using Xunit;

namespace Get.IikoTransportApiClient.Tests
{
    /// <summary>The client against the cloud replacement on a loopback port.</summary>
    public sealed class TransportApiClientTests : IDisposable
    {
        private readonly RemoteServiceHost _cloud = new RemoteServiceHost(new IikoCloudService());
        private readonly List<TransportErrorEventArgs> _errors = new List<TransportErrorEventArgs>();
        private readonly TransportApiClient _client;

        public TransportApiClientTests()
        {
            // The store is static, so without this reset, state from one test would carry into the
            // next.
            IikoLoyaltyStore.Reset();
            _client = new TransportApiClient("apikey", _cloud.BaseUrl);
            _client.TransportError += (s, e) => _errors.Add(e);
        }

        public void Dispose() { _client.Dispose(); _cloud.Dispose(); }

        [Fact]
        public void TakesATokenAndTakesItAgainWhenTheServerNoLongerKnowsIt()
        {
            var org = IikoLoyaltyStore.OrganizationId;
            Assert.Equal(org.ToString(), _client.GetOrganizations(null, true, false).Result.Single().Id);
            ((IikoCloudService)_cloud.Service).ExpireTokens();
            var guest = _client.GetCustomerInfo(org, "phone", "+79990000001").Result;
            Assert.Equal(500m, guest.WalletBalances.Single().Balance);
            Assert.Equal(2, _cloud.Service.Received.Count(r => r.Path == "/api/1/access_token"));
            Assert.Empty(_errors);
        }

        [Fact]
        public void AnErrorAnswerOrNoServerRaisesTheErrorEventAndThrows()
        {
            // Result wraps the failure in an AggregateException. The inner HttpRequestException
            // carries the server's own message, and the event reports Code Unknown.
            var e = Assert.Throws<AggregateException>(() => _client.GetCustomerInfo(IikoLoyaltyStore.OrganizationId, "phone", "+70000000000").Result);
            Assert.Equal("There is no user with such phone", Assert.IsType<HttpRequestException>(e.InnerException).Message);
            Assert.Equal(TransportErrorCode.Unknown, _errors.Single().Code);

            // A free port with nothing listening on it. The resulting error is appended to the
            // same list, hence Last.
            using (var offline = new TransportApiClient("apikey", $"http://127.0.0.1:{RemoteServiceHost.FreePort()}/"))
            {
                offline.TransportError += (s, a) => _errors.Add(a);
                Assert.Throws<AggregateException>(() => offline.GetOrganizations(null, true, false).Result);
            }
            Assert.Equal(TransportErrorCode.ServerUnavailable, _errors.Last().Code);
        }
    }
}
