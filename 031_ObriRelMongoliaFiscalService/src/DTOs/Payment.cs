/*
 * Turns one order payment into the fiscal payment form: a code from the payment kind, a fixed paid
 * status, and the sum cut to whole units.
 */
using ObriRel.MongoliaFiscalService.Enums;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.MongoliaFiscalService.DTOs
{
    public class Payment
    {
        private const string PaidStatus = "PAID";

        public Payment()
        {

        }

        public Payment(IPaymentItem paymentItem)
        {
            Code = MapPaymentType(paymentItem.Type.Kind);
            Status = PaidStatus;
            // The cast drops fractions, so 99.9 becomes 99.
            PaidAmount = (int)paymentItem.Sum;
        }

        public string Code { get; set; }
        public string Status { get; set; }
        public int PaidAmount { get; set; }

        /// <summary>
        /// Returns the enum name as text, such as "PAYMENT_CARD" for a card. Credit maps to bank
        /// transfer, write-off to BONUS_CARD_TEST and voucher to EMD. Any other kind falls back to
        /// cash.
        /// </summary>
        private string MapPaymentType(PaymentTypeKind kind)
        {
            switch (kind)
            {
                case PaymentTypeKind.Cash:
                    return PaymentType.CASH.ToString();
                case PaymentTypeKind.Card:
                    return PaymentType.PAYMENT_CARD.ToString();
                case PaymentTypeKind.Credit:
                    return PaymentType.BANK_TRANSFER.ToString();
                case PaymentTypeKind.Writeoff:
                    return PaymentType.BONUS_CARD_TEST.ToString();
                case PaymentTypeKind.Voucher:
                    return PaymentType.EMD.ToString();
                default:
                    return PaymentType.CASH.ToString();
            }
        }
    }
}
