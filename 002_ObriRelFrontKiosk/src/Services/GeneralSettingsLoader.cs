/*
 * Fetches documents for this organisation from a remote storage service over HTTP and keys each
 * request by the CompanyId in the plugin's stored registration. LoadSettings builds the query from
 * the PluginStorageUrl global setting, the CompanyId and the SKGeneralSettings data type, then
 * parses the response envelope's RawData string as a second JSON document and stores the result in
 * FenvoDexPlugin.GeneralSettings. LoadStorageData does the same for any data type and returns the
 * result instead of storing it. Both use LoadRegistrationSettings, which falls back to an empty
 * registration, and ApiRequest to build the request; web and JSON errors become warnings.
 */
using Get.KioskData.Menu;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using TextBox = Resto.Front.Api.Data.Settings.TextBox;

namespace ObriRel.Front.Kiosk.Services
{
    /// <summary>
    /// Fills FenvoDexPlugin.GeneralSettings once at startup from the remote settings store.
    /// </summary>
    class GeneralSettingsLoader
    {
        /// <summary>
        /// On web or JSON errors the current GeneralSettings is left as it is and only replaced by
        /// a default when it is null. Exceptions of other types are not caught here.
        /// </summary>
        public static void LoadSettings()
        {
            var SKRegistration = LoadRegistrationSettings();

            var requestUrl = FenvoDexPlugin.GlobalSettings.Get<string>(s => s.PluginStorageUrl) + "?org=" + SKRegistration.CompanyId + $"&data_type=SKGeneralSettings";

            var method = "GET";
            try
            {
                // HttpWebResponse.GetResponse throws WebException for 4xx and 5xx statuses, so the
                // non-OK branch below only sees other status codes.
                using var response = (HttpWebResponse)ApiRequest(new Uri(requestUrl), method).GetResponse();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var settingsResponse = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    var settingsResult = JsonConvert.DeserializeObject<SettingsResponse>(settingsResponse);
                    // RawData holds JSON as a string, so the result is deserialised twice: first
                    // the envelope, then the settings themselves.
                    var generalSettings = settingsResult?.RawData == null ? null : JsonConvert.DeserializeObject<SKGeneralSettings>(settingsResult.RawData);
                    if (generalSettings != null)
                    {
                        FenvoDexPlugin.GeneralSettings = generalSettings;
                        PluginContext.Log.Info($"General settings obtained: {JsonConvert.SerializeObject(generalSettings)}");
                        return;
                    }
                    PluginContext.Log.Warn("No GeneralSettings stored for the organisation");
                }
                else PluginContext.Log.Warn($"Error to get GeneralSettings:\n{JsonConvert.SerializeObject(response)}");
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                PluginContext.Log.Warn($"Error to get GeneralSettings:\n{ex}");
            }

            // Callers can read GeneralSettings without a null check after this method returns
            // normally.
            if (FenvoDexPlugin.GeneralSettings == null) FenvoDexPlugin.GeneralSettings = new();
        }

        /// <summary>
        /// Another document the settings storage keeps for this organisation (e.g. SKMenu); null when
        /// there is none or the storage cannot be reached.
        /// </summary>
        public static T LoadStorageData<T>(string dataType) where T : class
        {
            // Unlike LoadSettings, no status code is checked: any response body that can be read
            // is parsed as the envelope.
            var requestUrl = FenvoDexPlugin.GlobalSettings.Get<string>(s => s.PluginStorageUrl) + "?org=" + LoadRegistrationSettings().CompanyId + "&data_type=" + dataType;
            try
            {
                using (var response = (HttpWebResponse)ApiRequest(new Uri(requestUrl), "GET").GetResponse())
                {
                    var settingsResult = JsonConvert.DeserializeObject<SettingsResponse>(new StreamReader(response.GetResponseStream()).ReadToEnd());
                    return settingsResult?.RawData == null ? null : JsonConvert.DeserializeObject<T>(settingsResult.RawData);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is JsonException)
            {
                PluginContext.Log.Warn($"No {dataType} in the settings storage: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads the "SKRegistration" text-box setting, whose value is JSON. When the plugin has no
        /// settings or no such entry, a new empty registration is returned.
        /// </summary>
        private static SKRegistration LoadRegistrationSettings()
        {
            var genSettings = PluginContext.Integration.ObriRelSettings(FenvoDexPlugin.AssemblyId);
            if (genSettings != null)
            {
                var regSettings = genSettings.GetSettings()
                    .FirstOrDefault(s => s.Key == "SKRegistration");
                if (regSettings != null)
                {
                    var registrationJson = ((TextBox)regSettings).Value;
                    return JsonConvert.DeserializeObject<SKRegistration>(registrationJson);
                }
            }
            PluginContext.Log.Warn("No Registration found in Plugin Settings, make new Registration");
            return new SKRegistration();
        }

        /// <summary>
        /// Builds an HTTP request with a JSON content type. A body is written only when parameters
        /// are given, and both callers pass none, so their GET requests carry no body.
        /// </summary>
        private static HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {
            var httprequest = (HttpWebRequest)WebRequest.Create(uriWithQuerry);
            httprequest.Method = method;
            httprequest.ContentType = "application/json";
            var request = JsonConvert.SerializeObject(parameters);
            // JsonConvert serialises a null object as the text "null", so this test skips the body
            // exactly when parameters is null.
            if (request != "null")
            {
                var byteArray = Encoding.UTF8.GetBytes(request);
                using (var dataStream = httprequest.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
            }

            return httprequest;
        }
    }
}
