/*
 * QR creation reply carrying the QR payload to render and the sale token used by later calls.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    using Newtonsoft.Json;

    public class QrResponse : Response
    {
        [JsonProperty("qrSBP")]
        public string QrSBP { get; set; }

        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }
    }
}
