namespace Get.Plugins.BravaTec.DTOs
{
    /// <summary>
    /// Gift card balance lookup result.
    /// </summary>
    public class GiftCardBalanceResponseDTO : ResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("prepaidCardDetails")]
        public PrepaidCardDetails PrepaidCardDetails { get; set; }
    }
}
