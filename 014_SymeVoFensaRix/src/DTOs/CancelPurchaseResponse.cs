/*
 * Reply to a purchase cancellation, carrying only the inherited status and error message.
 */
namespace SymeVo.FensaRix.DTOs
{
    class CancelPurchaseResponse : Response
    {
        public CancelPurchaseResponse()
        {

        }
    }
}
