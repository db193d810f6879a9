/*
 * Wallet redemption response: redemption details plus the inherited response fields.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class BlueWalletTransactionResponseDTO : ResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("redemptions")]
        public Redemptions Redemptions { get; set; }
    }
}
