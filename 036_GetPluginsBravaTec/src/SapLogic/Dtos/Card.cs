/*
 * Builds the card entry of a sales record from a tender and its order, and carries it as JSON with
 * camel-case keys. The constructor copies the tender's sequence number and type code, then
 * GetCardNumber picks the card number by the tender's inner type. Most kinds read a JSON entry
 * that the order keeps under a plugin key, through Read, while the two e-menu kinds take the
 * tender's own additional data. Unknown kinds and missing data give a null number.
 */
namespace Get.Plugins.BravaTec.SapLogic.Dtos
{
    using Get.Plugins.BravaTec.DTOs;
    using Get.Plugins.BravaTec.SapLogic.Models;
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Orders;

    /// <summary>
    /// Card entry of a sales record for a non-cash tender: the tender it belongs to and the card
    /// number the order keeps for that kind of payment.
    /// </summary>
    public class Card
    {
        [JsonConstructor]
        public Card()
        {
        }

        public Card(Tender tender, IOrder order)
        {
            this.SequenceNumber = tender.SequenceNumber;
            this.CardTypeCode = tender.TenderTypeCode;
            this.CardNumber = GetCardNumber(tender, order);
        }

        [JsonProperty("sequenceNumber")]
        public int SequenceNumber { get; set; }

        [JsonProperty("cardTypeCode")]
        public string CardTypeCode { get; set; }

        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        private static string GetCardNumber(Tender tender, IOrder order)
        {
            switch (tender.InnerTypeCode)
            {
                case InnerTypeCode.BlueWallet:
                    // Each ?. step turns a missing entry, redemption block or wallet number into a
                    // null card number instead of an exception.
                    return Read<BlueWalletTransactionResponseDTO>(order, BravaTecPlugin.ExternalDataBlueWalletTransactionResponse)?.Redemptions?.WalletNumber;
                case InnerTypeCode.GiftCard:
                    return Read<PrepaidCardDetails>(order, BravaTecPlugin.ExternalDataGiftCardTransactionResponse)?.CardNumber;
                case InnerTypeCode.ManualCard:
                    return Read<ManualCardDto>(order, BravaTecPlugin.ExternalDataManualCard)?.CardNumber;
                case InnerTypeCode.GiftCertificate:
                    return Read<GiftCertificateDTO>(order, BravaTecPlugin.ExternalDataGiftCertificate)?.CertificateNumber;
                case InnerTypeCode.EMenuBlueWallet:
                // Both e-menu kinds fall through to the same case, so both take the tender's
                // additional data as the number.
                case InnerTypeCode.EMenuCardQR:
                    return tender.EMenuPaymentItemAdditionalData;
                default:
                    return null;
            }
        }

        private static T Read<T>(IOrder order, string key) where T : class
        {
            var data = order.TryGetOrderExternalDataByKey(key);
            // An absent or empty entry returns null without reaching the deserializer; text that
            // is present but is not JSON for T throws out of the Card constructor.
            return string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<T>(data);
        }
    }
}
