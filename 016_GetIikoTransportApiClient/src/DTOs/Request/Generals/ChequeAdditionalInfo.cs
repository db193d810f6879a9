using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Информация для чека
    /// </summary>
    public class ChequeAdditionalInfo
    {
        /// <summary>
        /// Клиенту нужен фискальный чек
        /// </summary>
        [JsonProperty("needReceipt")] 
        public bool NeedReceipt;
        
        /// <summary>
        /// Email для фискального чека
        /// </summary>
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email;
        
        /// <summary>
        /// Место расчета для фискального чека
        /// </summary>
        [JsonProperty("settlementPlace", NullValueHandling = NullValueHandling.Ignore)]
        public string SettlementPlace;
        
        /// <summary>
        /// Телефон для фискального чека
        /// </summary>
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ChequeAdditionalInfo()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="phone">Телефон для фискального чека</param>
        /// <param name="email">Email для фискального чека</param>
        /// <param name="settlementPlace">Место расчета для фискального чека</param>
        /// <param name="needReceipt">Клиенту нужен фискальный чек</param>
        public ChequeAdditionalInfo(string phone, string email, string settlementPlace, bool needReceipt)
        {
            // The parameter order (phone, email, settlementPlace, needReceipt) differs from the
            // field order, so positional calls must follow the parameters.
            Phone = phone;
            // A null email, phone or settlementPlace is left out of the JSON rather than sent as
            // null.
            Email = email;
            SettlementPlace = settlementPlace;
            // needReceipt is always serialized, so false is sent explicitly.
            NeedReceipt = needReceipt;
        }
    }
}
