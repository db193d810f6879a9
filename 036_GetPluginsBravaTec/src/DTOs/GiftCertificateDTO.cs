/*
 * Gift certificate reference held as a type string and a certificate number.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class GiftCertificateDTO
    {
        [Newtonsoft.Json.JsonProperty("certificateType")]
        public string CertificateType { get; set; }

        [Newtonsoft.Json.JsonProperty("certificateNumber")]
        public string CertificateNumber { get; set; }
    }
}
