// Stand-in for the front program's plugin API: one-call forms that open an edit session,
// make one change and submit it with the given credentials.
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static ICredentials GetCredentials(this IOperationService os) => os.GetCredentials();

        public static void AddFlexibleSumDiscount(this IOperationService os, decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials)
            => os.AddFlexibleSumDiscount(sum, discountType, order, credentials);

        public static void ChangeSelectiveDiscount(this IOperationService os, IReadOnlyList<(System.Guid orderItemId, decimal discountSum)> discountSums, IOrder order,
            IDiscountType discountType, ICredentials credentials)
            => os.ChangeSelectiveDiscount(discountSums, order, discountType, credentials);

        public static IOrderProductItem AddOrderProductItem(this IOperationService os, decimal amount, IProduct product, IOrder order, IOrderGuestItem guest,
            IProductSize size, ICredentials credentials, OrderItemCourse course = OrderItemCourse.Unspecified, decimal? price = null)
        {
            var session = os.CreateEditSession();
            var stub = session.AddOrderProductItem(amount, product, order, guest, size, course);
            if (price.HasValue) session.SetOpenPrice(price.Value, stub, order);
            return os.SubmitChanges(credentials, session).Get(stub);
        }

        public static void SetOpenPrice(this IOperationService os, decimal price, IOrderProductItem item, IOrder order, ICredentials credentials)
        {
            var session = os.CreateEditSession();
            session.SetOpenPrice(price, item, order);
            os.SubmitChanges(credentials, session);
        }

        public static void DeleteOrderItem(this IOperationService os, IOrder order, IOrderRootItem item, ICredentials credentials)
        {
            var session = os.CreateEditSession();
            session.DeleteOrderItem(order, item);
            os.SubmitChanges(credentials, session);
        }

        public static void DeletePrintedOrderItems(this IOperationService os, string comment, WriteoffOptions writeoffOptions, IOrder order,
            IReadOnlyList<IOrderRootItem> items, ICredentials credentials)
        {
            var session = os.CreateEditSession();
            session.DeletePrintedOrderItems(comment, writeoffOptions, order, items);
            os.SubmitChanges(credentials, session);
        }
    }
}
