/*
 * Cancel request body: the same sale_token payload as ReturnPaymentRequest, with nothing added.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    using Newtonsoft.Json;

    internal class CancelPaymentRequest : ReturnPaymentRequest
    {
        public CancelPaymentRequest(string saleToken)
            : base(saleToken)
        {
        }
    }
}
