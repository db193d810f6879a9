/*
 * Client for a transport API that fetches combo info, organization loyalty programs and
 * nomenclature for the organization set in global settings. Each public request method first calls
 * AcquireToken, which posts the API login and stores the returned bearer token. It then posts the
 * organization id with that token and deserializes a 200 response, blocking on .Result throughout.
 * Without a token the methods return null. On other failures RequestPackageInfo and
 * RequestTRNOrgPrograms fall back to a file loaded through DebugHelper, while
 * RequestNomenclatureInfo does so only for a non-200 status and returns null on an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ObriRel.Front.Kiosk.DTO;
using Get.KioskData.TRNs;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.iiko
{
    public class TRNClient : IDisposable
    {
        /// <summary>
        /// API login sent to the token endpoint; _apiToken holds the token from the latest
        /// successful AcquireToken call and is overwritten on each one.
        /// </summary>
        private readonly string _apiKey;
        private string _apiToken;
        private readonly HttpClient _client;

        /// <summary>
        /// These URLs are built from TransportBaseUrl when the client is constructed, so a later
        /// change to that setting reaches only new clients.
        /// </summary>
        private readonly string _tokenUrl =
            $"{FenvoDexPlugin.GlobalSettings.Get(s => s.TransportBaseUrl)}/api/1/access_token";

        private readonly string _packagesInfoUrl =
            $"{FenvoDexPlugin.GlobalSettings.Get(s => s.TransportBaseUrl)}/api/1/loyalty/iiko/get_combos_info";

        private readonly string _nomenclatureUrl =
            $"{FenvoDexPlugin.GlobalSettings.Get(s => s.TransportBaseUrl)}/api/1/nomenclature";

        private readonly string _iikoBizProgramsUrl =
            $"{FenvoDexPlugin.GlobalSettings.Get(s => s.TransportBaseUrl)}/api/1/loyalty/iiko/program";

        public TRNClient(string apiKey)
        {
            _apiKey = apiKey;

            // One HttpClient serves all calls of this instance and is released in Dispose; the
            // one-minute timeout makes a stalled call throw, which each method's catch handles.
            _client = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(1)
            };
        }

        private bool AcquireToken()
        {
            try
            {
                var tokenRequestBody =
                    new StringContent(
                        JsonConvert.SerializeObject(new Dictionary<string, string>
                        {
                            {"apiLogin", _apiKey}
                        }));

                // StringContent defaults to text/plain, so the JSON media type is set explicitly.
                tokenRequestBody.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = _client.PostAsync(_tokenUrl, tokenRequestBody)
                    .Result;

                var responseMessage = response.Content
                    .ReadAsStringAsync()
                    .Result;

                // Only 200 counts as success; any other status, even another 2xx, is logged with
                // the response body and returns false.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var tokenResponse =
                        JsonConvert.DeserializeObject<TokenResponse>(responseMessage);

                    // A 200 response with a missing or blank token counts as failure, and the
                    // previous _apiToken stays in place.
                    if (string.IsNullOrWhiteSpace(tokenResponse.Token))
                    {
                        PluginContext.Log.Error($"Got empty TRN token: {responseMessage}");
                        return false;
                    }

                    _apiToken = tokenResponse.Token;

                    return true;
                }

                PluginContext.Log.Error($"Failed requesting TRN token {response.StatusCode}: {responseMessage}");
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions, including the AggregateException that .Result wraps around network
                // errors and timeouts, are logged and give false.
                PluginContext.Log.Error("Got error, requesting TRN token:", ex);
                return false;
            }
        }

        public TRNPackageInfo RequestPackageInfo()
        {
            try
            {
                // A fresh token is requested before every call, so each request costs two round
                // trips.
                if (!AcquireToken())
                {
                    return null;
                }

                var requestObj = new Dictionary<string, Guid>
                {
                    {"organizationId", FenvoDexPlugin.GlobalSettings.Get(s => s.TransportOrganizationId)}
                };

                var requestBody = new StringContent(JsonConvert.SerializeObject(requestObj));

                requestBody.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_packagesInfoUrl),
                    Content = requestBody
                };

                // Added to the request message rather than to the client's default headers, so the
                // shared client carries no token between calls.
                request.Headers.Add("Authorization", "Bearer " + _apiToken);

                var response = _client.SendAsync(request)
                    .Result;

                var responseMessage = response.Content
                    .ReadAsStringAsync()
                    .Result;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<TRNPackageInfo>(responseMessage);
                }

                PluginContext.Log.Error($"Failed requesting packages info {response.StatusCode}: {responseMessage}");
                // On a non-200 status the result comes from the "trnResponse" file through
                // DebugHelper instead of being null.
                return DebugHelper.LoadFromFile<TRNPackageInfo>("trnResponse");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error, requesting packages info:", ex);
                return DebugHelper.LoadFromFile<TRNPackageInfo>("trnResponse");
            }
        }

        public OrganizationPrograms RequestTRNOrgPrograms()
        {
            try
            {
                if (!AcquireToken())
                {
                    return null;
                }

                var requestObj = new Dictionary<string, Guid>
                {
                    {"organizationId", FenvoDexPlugin.GlobalSettings.Get(s => s.TransportOrganizationId)}
                };

                var requestBody = new StringContent(JsonConvert.SerializeObject(requestObj));

                requestBody.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_iikoBizProgramsUrl),
                    Content = requestBody
                };

                request.Headers.Add("Authorization", "Bearer " + _apiToken);

                var response = _client.SendAsync(request)
                    .Result;

                // The body is read as bytes and decoded as UTF-8, then dumped through DebugHelper
                // before the status is checked, so error responses are dumped too.
                var responseMessageInBytes = response.Content
                    .ReadAsByteArrayAsync().Result;

                var responseMessageString = Encoding.UTF8.GetString(responseMessageInBytes);

                DebugHelper.DumpToFile("trnOrgProgResponseOrigin", responseMessageString);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<OrganizationPrograms>(responseMessageString);
                }

                PluginContext.Log.Error($"Failed requesting packages info {response.StatusCode}: {responseMessageString}");
                return DebugHelper.LoadFromFile<OrganizationPrograms>("trnOrgProgResponse");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error, requesting packages info:", ex);
                return DebugHelper.LoadFromFile<OrganizationPrograms>("trnOrgProgResponse");
            }
        }

        public TRNNomenclatureInfo RequestNomenclatureInfo()
        {
            try
            {
                if (!AcquireToken())
                {
                    return null;
                }

                // Object values are needed because the organization id is a Guid and startRevision
                // an int; startRevision is always sent as 0.
                var requestObj = new Dictionary<string, object>
                {
                    {"organizationId", FenvoDexPlugin.GlobalSettings.Get(s => s.TransportOrganizationId)},
                    {"startRevision", 0}
                };

                var requestBody = new StringContent(JsonConvert.SerializeObject(requestObj));

                requestBody.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_nomenclatureUrl),
                    Content = requestBody
                };

                request.Headers.Add("Authorization", "Bearer " + _apiToken);

                var response = _client.SendAsync(request)
                    .Result;

                var responseMessage = response.Content
                    .ReadAsStringAsync()
                    .Result;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<TRNNomenclatureInfo>(responseMessage);
                }

                PluginContext.Log.Error($"Failed requesting nomenclature info {response.StatusCode}: {responseMessage}");
                PluginContext.Log.Warn("Trying to load from dumped file trnNomenclature.json");

                return DebugHelper.LoadFromFile<TRNNomenclatureInfo>("trnNomenclature");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error, requesting nomenclature info:", ex);
                return null;
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
