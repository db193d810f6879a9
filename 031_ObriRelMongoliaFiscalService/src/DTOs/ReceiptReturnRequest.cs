/*
 * Builds a return request that names a sent receipt by the Id and Date kept in its cache entry.
 */
using ObriRel.MongoliaFiscalService.Mappers;

namespace ObriRel.MongoliaFiscalService.DTOs
{
    public class ReceiptReturnRequest
    {
        public ReceiptReturnRequest(ReceiptProductsCache receiptResponse)
        {
            Id = receiptResponse.Id;
            Date = receiptResponse.Date;
        }

        public string Id { get; set; }
        public string Date { get; set; }
    }
}
