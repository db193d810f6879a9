// Stand-in for the front program's plugin API (see README): members 025/026 (kiosk loyalty) call.
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        /// <summary>Adds an external payment item (as IOperationService.AddExternalPaymentItem) with the session's other changes.</summary>
        INewPaymentItemStub AddExternalPaymentItem(decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails,
            IPaymentType paymentType, IOrderStub order, string externalId = null);
        void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrderStub order);
    }
}
