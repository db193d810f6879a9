using System.Threading.Tasks;
using ObriRel.MongoliaFiscalService.DTOs;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    /// <summary>The VAT-exemption reason codes and the dialog that assigns them to an order's items.</summary>
    public interface IVatReasonCodeService
    {
        Task<VatReasonCodeResponse> GetAsync();
        void ShowVatReasonCodeSelectionDialog(IOrder order, IViewManager vm);
    }
}
