/*
 * Turns one payment into an SAP tender line holding a sequence number, currency, amount and type
 * code. Cash payments have their share of the change taken off the amount. A run of checks against
 * active payment types, order external data and settings then overwrites the type code and the
 * in-memory InnerTypeCode on each match, so the last matching check wins. InnerTypeCode and the
 * eMenu card number are kept out of the JSON and let SapOrder decide which tenders get card
 * records.
 */
namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using System;
    using System.Linq;

    using Get.Plugins.BravaTec.DTOs;
    using Get.Plugins.BravaTec.Helpers;
    using Get.Plugins.BravaTec.Properties;
    using Get.Plugins.BravaTec.SapLogic.Dtos;

    using Newtonsoft.Json;

    using Resto.Front.Api;
    using Resto.Front.Api.Data.Payments;

    public class Tender
    {
        /// <summary>
        /// For Json.NET deserialization.
        /// </summary>
        [JsonConstructor]
        public Tender()
        {

        }

        /// <summary>
        /// Zero-amount cash tender used when an order has no payments.
        /// </summary>
        public Tender(int sequenceNumber)
        {
            this.SequenceNumber = sequenceNumber;
            this.TenderCurrencyCode = BravaTecPlugin.CurrencyCode;
            this.TenderAmount = decimal.Zero;
            this.TenderTypeCode = "Cash";
        }


        /// <summary>
        /// Empty external-data strings skip their checks. A non-cash payment that matches no check
        /// keeps TenderTypeCode null and InnerTypeCode at its default value.
        /// </summary>
        public Tender(int sequenceNumber, IPaymentItem paymentItem, decimal? cashChangeSum = null, string hpalExtData = "", string manualCardExrData = "", string giftCertificateExtData = "")
        {
            this.SequenceNumber = sequenceNumber;
            this.TenderCurrencyCode = BravaTecPlugin.CurrencyCode;
            this.TenderAmount = DecimalConverted.GetFloatingPointNumber(paymentItem.Sum);

            if (paymentItem.Type.Kind == PaymentTypeKind.Cash)
            {
                if (cashChangeSum != null)
                {
                    // The caller passes this payment's share of the change: what earlier cash
                    // payments have not taken off, at most this payment's sum.
                    this.TenderAmount = DecimalConverted.GetFloatingPointNumber(paymentItem.Sum) - cashChangeSum.Value;
                }

                this.InnerTypeCode = InnerTypeCode.Cash;
                // Cash in a foreign currency is coded FCUR; otherwise the payment type name is
                // used.
                this.TenderTypeCode = paymentItem.CurrencyInfo == null ? paymentItem.Type.Name : "FCUR";
            }

            // Only the first active type of the blue wallet system is compared; with none active,
            // the null id never matches.
            var bluewallet = PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.BlueWalletPaymentProcessor.PaymentSystemKey)
                .FirstOrDefault();
            if (paymentItem.Type.Id == bluewallet?.Id)
            {
                this.InnerTypeCode = InnerTypeCode.BlueWallet;
                this.TenderTypeCode = paymentItem.Type.Name;
            }

            // Unlike the other systems, any active gift card type can match here.
            if (PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.GiftCardPaymentProcessor.PaymentSystemKey).Any(p => p.Id.Equals(paymentItem.Type.Id)))
            {
                this.InnerTypeCode = InnerTypeCode.GiftCard;
                this.TenderTypeCode = paymentItem.Type.Name;
            }

            // The Hpal data is deserialized for every payment but applies only to the payment type
            // it names. That type's code becomes its name, a space and the Value.
            if (!string.IsNullOrEmpty(hpalExtData))
            {
                var hpalPayment = JsonConvert.DeserializeObject<HpalExternalData>(hpalExtData);
                if (paymentItem.Type.Id == hpalPayment.PaymentTypeId)
                {
                    this.InnerTypeCode = InnerTypeCode.Hpal;
                    this.TenderTypeCode = paymentItem.Type.Name + " " + hpalPayment.Value;
                }
            }

            // Manual card data applies only to the first active manual card type, whose code gets
            // the card type appended after a space.
            if (!string.IsNullOrEmpty(manualCardExrData))
            {
                var manualCardPayment = JsonConvert.DeserializeObject<ManualCardDto>(manualCardExrData);
                var manualCardType = PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.ManualCardPaymentProcessor.PaymentSystemKey)
                    .FirstOrDefault();
                if (paymentItem.Type.Id == manualCardType?.Id)
                {
                    this.InnerTypeCode = InnerTypeCode.ManualCard;
                    this.TenderTypeCode = paymentItem.Type.Name + " " + manualCardPayment.CardType;
                }
            }

            // Same pattern for gift certificates, appending the certificate type.
            if (!string.IsNullOrEmpty(giftCertificateExtData))
            {
                var giftCertificatePayment = JsonConvert.DeserializeObject<GiftCertificateDTO>(giftCertificateExtData);
                var giftCertificateType =
                    PluginContext.Operations
                        .GetActivePaymentTypes(
                            BravaTecPlugin.GiftCertificatePaymentProcessor.PaymentSystemKey)
                        .FirstOrDefault();
                if (paymentItem.Type.Id == giftCertificateType?.Id)
                {
                    this.InnerTypeCode = InnerTypeCode.GiftCertificate;
                    this.TenderTypeCode = paymentItem.Type.Name + " " + giftCertificatePayment.CertificateType;
                }
            }

            // The eMenu checks run after the others, so a match on these settings ids overrides
            // any earlier type code.
            if (paymentItem.Type.Id.Equals(Settings.Default.BlueWalletPaymentTypeIdForEMenu))
            {
                this.TenderTypeCode = paymentItem.Type.Name;
                this.InnerTypeCode = InnerTypeCode.EMenuBlueWallet;
                // The card number is kept only when the additional data is card data.
                if (paymentItem.AdditionalData is CardPaymentItemAdditionalData itemAdditionalData)
                {
                    this.EMenuPaymentItemAdditionalData = itemAdditionalData.CardNumber;
                }
            }

            // Rounding changes only the type code. InnerTypeCode stays as the earlier checks set
            // it, for example Cash for a cash rounding type.
            if (paymentItem.Type.Id.Equals(Settings.Default.RoundingBalancePaymentMethodId))
            {
                this.TenderTypeCode = "Rounding";
            }

            if (paymentItem.Type.Id.Equals(Settings.Default.CardsQRPaymentTypeIdForEMenu))
            {
                this.InnerTypeCode = InnerTypeCode.EMenuCardQR;
                if (paymentItem.AdditionalData is CardPaymentItemAdditionalData itemAdditionalData)
                {
                    this.EMenuPaymentItemAdditionalData = itemAdditionalData.CardNumber;

                    // When the card number splits on spaces into exactly four parts, its first
                    // part is put after the type name with every QR removed. For example, name
                    // "Card QR" and number "A B C D" give "Card A". Otherwise the earlier type
                    // code stays.
                    var cardLogo = this.EMenuPaymentItemAdditionalData.Split(' ');

                    if (cardLogo.Count() == 4)
                    {
                        string suffix = cardLogo[0];
                        this.TenderTypeCode = paymentItem.Type.Name.Replace("QR", "") + suffix;
                    }
                }
            }
        }

        [JsonProperty("sequenceNumber")]
        public int SequenceNumber { get; set; }

        [JsonProperty("tenderTypeCode")]
        public string TenderTypeCode { get; set; }

        [JsonProperty("tenderCurrencyCode")]
        public string TenderCurrencyCode { get; set; }

        [JsonProperty("tenderAmount")]
        public Decimal TenderAmount { get; set; }

        /// <summary>
        /// Not serialized; SapOrder reads it to leave cash tenders out when building card records.
        /// </summary>
        [JsonIgnore]
        public InnerTypeCode InnerTypeCode { get; set; }

        [JsonIgnore]
        public string EMenuPaymentItemAdditionalData { get; set; }
    }
}
