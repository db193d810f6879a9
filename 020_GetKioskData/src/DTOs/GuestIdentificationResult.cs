/*
 * Guest identification response. It inherits the additional-info list and gifts, and adds customer
 * id, name, lock code, wallet, points and verification flags, and the loyalty provider as text.
 * GuestData extends it with phone, card and demo failure flags.
 */
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class GuestIdentificationResult : AdditionalsInfosResult
    {
        /// <summary>
        /// The JSON name is customerId while the property is Id, so renaming the property keeps the
        /// wire format.
        /// </summary>
        [JsonProperty("customerId", Required = Required.Default)]
        public string Id { get; set; }

        [JsonProperty("customerName", Required = Required.Default)]
        public string Name { get; set; }

        [JsonProperty("lockCode", Required = Required.Default)]
        public string LockCode { get; set; }

        [JsonProperty("wallet", Required = Required.Default)]
        public Wallet Wallet { get; set; }

        [JsonProperty("pointsEnabled", Required = Required.Default)]
        public bool PointsEnabled { get; set; }
        
        [JsonProperty("loyaltyProvider", Required = Required.Default)]
        public string LoyaltyProvider { get; set; }

        /// <summary>
        /// Электронная карта была верифицирована или нет.
        /// </summary>
        [JsonProperty("verified", Required = Required.Default)]
        public bool Verified { get; set; }
    }
}
