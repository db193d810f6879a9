// Stand-in host (see README, stubs): external payment items added and deleted in an edit session;
// they are applied on submit together with the session's other changes (edit kinds AddPayment and
// DeletePayment of Feature.Payments.cs). The payment's additional data crosses domains: [Serializable].
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    [Serializable] public class NewPaymentItemStub : INewPaymentItemStub { public NewPaymentItemStub(Guid id) { Id = id; } public Guid Id { get; } }

    public partial class EditSession
    {
        public INewPaymentItemStub AddExternalPaymentItem(decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails,
            IPaymentType paymentType, IOrderStub order, string externalId = null)
        {
            var type = paymentType as PaymentType ?? throw new ArgumentException("Not a payment type of the host.", nameof(paymentType));
            var item = new PaymentItem { Id = Guid.NewGuid(), Sum = sum, TypeInfo = type, AdditionalData = data, IsExternal = true, IsReadOnly = readOnly, ExternalId = externalId };
            Record("AddPayment", order, new EditCommand { Payment = item });
            return new NewPaymentItemStub(item.Id);
        }

        public void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrderStub order)
            => Record("DeletePayment", order, new EditCommand { ItemId = paymentItem.Id });
    }
}
