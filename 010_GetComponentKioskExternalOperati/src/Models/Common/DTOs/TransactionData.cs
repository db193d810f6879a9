/*
 * Carries an RRN, written under the uppercase name "RRN". The empty constructor lets Json.NET
 * create the object before it sets the property.
 */
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.DTOs
{
    public class TransactionData
    {
        public TransactionData()
        {
            
        }
        public TransactionData(string rrn)
        {
            Rrn = rrn;
        }
        
        [JsonProperty("RRN")]
        public string Rrn { get; set; }
    }
}
