/*
 * Locale settings from an authorization response: locale and currency names, currency position and
 * the number of currency decimal digits.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class LocaleInfo
    {
        [Newtonsoft.Json.JsonProperty("locale")]
        public string Locale { get; set; }

        [Newtonsoft.Json.JsonProperty("currency")]
        public string Currency { get; set; }

        [Newtonsoft.Json.JsonProperty("currencyPosition")]
        public object CurrencyPosition { get; set; }

        [Newtonsoft.Json.JsonProperty("currencyDecimalDigits")]
        public int CurrencyDecimalDigits { get; set; }
    }
}
