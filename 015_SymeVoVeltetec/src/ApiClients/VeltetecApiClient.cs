/*
 * Sends one object per call to the Veltetec server as a JSON POST. A server refusal becomes an
 * exception that carries the status code and the response body. The settings supply the base
 * address, the place id and whether certificate checks are skipped.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api;
using SymeVo.Veltetec.Properties;

namespace SymeVo.Veltetec.ApiClients
{
    /// <summary>Posts the plugin's data to the Veltetec server: {VeltetecAddress}/{path}?placeId={VeltetecPlaceId}.</summary>
    public class VeltetecApiClient
    {
        public static VeltetecApiClient Instance { get; } = new VeltetecApiClient();

        /// <summary>Sends the object as JSON; a refusal or no answer throws with the server's text.</summary>
        public void SendData(object data, string path)
        {
            var json = JsonConvert.SerializeObject(data);
            // TrimEnd removes any trailing slashes from the address so the path joins with exactly
            // one. For example, an address ending in "/" plus the path "orders" yields one slash
            // before "orders". The place id is escaped for use in the query.
            var request = (HttpWebRequest)WebRequest.Create($"{Settings.Default.VeltetecAddress.TrimEnd('/')}/{path}?placeId={Uri.EscapeDataString(Settings.Default.VeltetecPlaceId)}");
            request.Method = "POST";
            request.ContentType = "application/json";
            // The callback returns true, so every server certificate is accepted, for this request
            // only.
            if (Settings.Default.IgnoreSslError)
                request.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            var bytes = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            // The body is logged only after it has been written; if opening the request stream
            // throws, nothing is logged.
            PluginContext.Log.Info($"Veltetec {path}: {json}");
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    PluginContext.Log.Info($"Veltetec {path}: {(int)response.StatusCode}");
            }
            catch (WebException e) when (e.Response != null)
            {
                // The rethrown WebException keeps the original as its inner exception and adds the
                // numeric status and the body text.
                using (var reader = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8))
                    throw new WebException($"Veltetec {path}: {(int)((HttpWebResponse)e.Response).StatusCode} {reader.ReadToEnd()}", e);
            }
        }
    }
}
