// Stand-in host (see README, stubs): an external payment item added in an edit session under the id the
// plugin gives it (applied on submit as the other session payments, Feature.SessionPayments.cs).
using System;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    public partial class EditSession
    {
        public INewPaymentItemStub AddExternalPaymentItem(Guid id, decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails,
            IPaymentType paymentType, IOrderStub order)
        {
            var type = paymentType as PaymentType ?? throw new ArgumentException("Not a payment type of the host.", nameof(paymentType));
            Record("AddPayment", order, new EditCommand { Payment = new PaymentItem { Id = id, Sum = sum, TypeInfo = type, AdditionalData = data, IsExternal = true, IsReadOnly = readOnly } });
            return new NewPaymentItemStub(id);
        }
    }
}
