/*
 * Receipt options that CloseOrderRequest sends: whether a receipt is needed, plus phone, email and
 * settlement place, each under its own camelCase JSON key.
 */
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class ChequeAdditionalInfo
    {
        public ChequeAdditionalInfo(string phone, string email, string settlementPlace, bool needReceipt)
        {
            Phone = phone;
            Email = email;
            SettlementPlace = settlementPlace;
            NeedReceipt = needReceipt;
        }

        /// <summary>
        /// Lets the deserializer create an empty instance and fill it through the setters. This
        /// class has no null-skipping, so unset strings are written as JSON null.
        /// </summary>
        public ChequeAdditionalInfo()
        {
        }

        [JsonProperty(PropertyName = "needReceipt")]
        public bool NeedReceipt { get; set; }


        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }



        [JsonProperty(PropertyName = "settlementPlace")]
        public string SettlementPlace { get; set; }


        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
    }
}
