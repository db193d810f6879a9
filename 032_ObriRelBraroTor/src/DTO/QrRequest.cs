/*
 * Builds the JSON body for a QR-code creation request. The caller supplies only the amount. The
 * source and terminal ids come from Helpers, and the merchant, account, template, QR type and
 * lifetime come from application settings, all read once in the constructor.
 */
using ObriRel.BraroTor.Handlers;
using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTO
{
    public class QrRequest
    {
        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("templateVersion")]
        public string TemplateVersion { get; set; }

        [JsonProperty("qrcType")]
        public string QrcType { get; set; }

        [JsonProperty("qrcExpire")]
        public int QrcExpire { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        public QrRequest(decimal amount)
        {
            SourceId = Helpers.GetSourceId();
            TerminalId = Helpers.GetTerminalId();
            MerchantId = Properties.Settings.Default.MerchantId;
            Account = Properties.Settings.Default.Account;
            TemplateVersion = Properties.Settings.Default.TemplateVersion;
            QrcType = Properties.Settings.Default.QrcType;
            // The same QrExpiryTime setting also sets, in minutes, how long CheckState keeps
            // polling.
            QrcExpire = Properties.Settings.Default.QrExpiryTime;
            // Converts the amount to minor units and truncates toward zero, so 12.345 becomes
            // 1234.5 and then 1234. Amounts outside the int range make the decimal-to-int cast
            // throw an OverflowException.
            Amount = (int)(amount * 100);
            Currency = "RUB";
        }
    }
}
