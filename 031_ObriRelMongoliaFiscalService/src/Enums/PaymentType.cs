/*
 * Payment codes whose names Payment sends as text.
 */
namespace ObriRel.MongoliaFiscalService.Enums
{
    public enum PaymentType
    {
        CASH,
        PAYMENT_CARD,
        BANK_TRANSFER,
        BONUS_CARD_TEST,
        EMD
    }
}
