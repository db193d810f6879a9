/*
 * Refunds a QR payment from an order's saved external data and reports the outcome as a
 * QrRefundResult.
 */
using ObriRel.AlfaSBP.ApiClient.Models;
using ObriRel.AlfaSBP.Models;
using System.Threading.Tasks;

namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IQrReversalService
    {
        Task<QrRefundResult> ProcessRefundAsync(OrderExternalData context);
    }
}
