// Stand-in for the front program's plugin API (see README): members the Sydafen (012) and Food-x (039)
// plugins call, written from their callers.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        /// <summary>Makes an order on the given tables, served by the given waiter.</summary>
        INewOrderStub CreateOrder(IEnumerable<ITable> tables, IUser waiter);
        /// <summary>Adds an external payment item with the id given.</summary>
        INewPaymentItemStub AddExternalPaymentItem(Guid id, decimal sum, bool readOnly, IPaymentItemAdditionalData data, IPaymentItemAdditionalData organizationPaymentDetails,
            IPaymentType paymentType, IOrderStub order);
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationArgumentExtensions
    {
        /// <summary>The value of the order's external data under the key, or null.</summary>
        public static string TryGetOrderExternalDataByKey(this Data.Orders.IOrder order, string key) => order.TryGetOrderExternalDataByKey(key);
    }
}
