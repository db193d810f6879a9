/*
 * Tax types whose names label receipts and match cached entries.
 */
namespace ObriRel.MongoliaFiscalService.Enums
{
    public enum TaxType
    {
        VAT_ZERO,
        VAT_FREE,
        NO_VAT,
        VAT_ABLE
    }
}
