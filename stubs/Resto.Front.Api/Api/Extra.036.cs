// Stand-in for the front program's plugin API (see README): members 036 (BravaTec retail) calls,
// written from its callers.
using System;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Data.Screens
{
    /// <summary>The payment screen of an order, under the name 036 matches it by.</summary>
    public partial interface IOrderPayScreen : IScreenWithOrder { }
    public partial interface IPaymentScreen : IOrderPayScreen { }
}

namespace Resto.Front.Api.Data.Payments
{
    /// <summary>What a card payment carries: the card number (as an eMenu order's payment brings it).</summary>
    [Serializable]
    public class CardPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CardNumber { get; set; }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class Extra036Extensions
    {
        /// <summary>Edits the payment screen on show: the callback gets (its context, popups, the screen's operation service).</summary>
        public static bool TryEditCurrentPaymentScreen(this IOperationService os, Func<(IPaymentScreenUpdatedContext context, IViewManager vm, IOperationService os), object> edit)
            => os.TryEditCurrentPaymentScreen(x => { edit((x.context, x.vm, x.os)); });

        /// <summary>Changes a payment item's sum (with no change of discounts).</summary>
        public static void ChangePaymentItemSum(this IOperationService os, decimal sum, decimal? deltaDiscountSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
            => os.ChangePaymentItemSum(sum, null, null, paymentItem, order, credentials);

        /// <summary>Adds a product item of the product's default size.</summary>
        public static IOrderProductItem AddOrderProductItem(this IOperationService os, decimal amount, IProduct product, IOrder order, IOrderGuestItem guest,
            ICredentials credentials, OrderItemCourse course = OrderItemCourse.Unspecified, decimal? price = null)
            => os.AddOrderProductItem(amount, product, order, guest, null, credentials, course, price);
    }
}

namespace Resto.Front.Api.UI
{
    public static class ViewManagerExtensions
    {
        /// <summary>An OK/Cancel popup whose buttons carry the given captions; true = OK (036, 040).</summary>
        public static bool ShowOkCancelPopup(this IViewManager vm, string title, string message, string okButtonText, string escButtonText)
            => vm.ShowOkCancelPopup(title, message);
    }
}
