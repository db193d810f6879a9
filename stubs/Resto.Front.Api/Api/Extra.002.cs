// Stand-in for the front program's plugin API (see README): members the kiosk connector (002) calls,
// written from its callers.
using System;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>The licence does not allow the operation (e.g. registering a payment system).</summary>
    [Serializable]
    public class LicenseRestrictionException : ApiException
    {
        public LicenseRestrictionException(string message) : base(message) { }
        protected LicenseRestrictionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>The user lacks a permission the operation needs.</summary>
    [Serializable]
    public class PermissionDeniedException : ApiException
    {
        public PermissionDeniedException(string message) : base(message) { }
        protected PermissionDeniedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    /// <summary>Extra data for the cheque printed on paying (nothing the stand-in host prints).</summary>
    [Serializable]
    public class ChequeAdditionalInfo { }
}

namespace Resto.Front.Api.Data.Assortment
{
    /// <summary>The product's goods-nomenclature code: marking of the product.</summary>
    public interface IOuterEconomicActivityNomenclatureCode
    {
        string OuterEanCode { get; }
        bool IsMarked { get; }
        bool AllowSkipMarkScan { get; }
    }
}

namespace Resto.Front.Api
{
    public static class Extra002Extensions
    {
        /// <summary>Adds a product item at the given price (null: the menu price).</summary>
        public static INewOrderItemStub AddOrderProductItem(this IEditSession session, decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest,
            IProductSize size, OrderItemCourse course = OrderItemCourse.Unspecified, decimal? price = null)
        {
            var stub = session.AddOrderProductItem(amount, product, order, guest, size, course);
            if (price.HasValue) session.SetOpenPrice(price.Value, stub, order);
            return stub;
        }

        /// <summary>External payment item added for a guest of the order (the host keeps payments per order).</summary>
        public static IPaymentItem AddExternalPaymentItem(this IOperationService os, decimal sum, bool readOnly, IPaymentItemAdditionalData data,
            IPaymentItemAdditionalData organizationPaymentDetails, IPaymentType paymentType, IOrder order, ICredentials applyingUser, IOrderGuestItem guest)
            => os.AddExternalPaymentItem(sum, readOnly, data, organizationPaymentDetails, paymentType, order, applyingUser);

        public static void PayOrder(this IOperationService os, IOrder order, bool printCheque, ICredentials credentials, ChequeAdditionalInfo chequeAdditionalInfo)
            => os.PayOrder(order, printCheque, credentials);

        public static void ShowOkPopup(this UI.IViewManager viewManager, string title, string message, string buttonText) => viewManager.ShowOkPopup(title, message);
    }
}
