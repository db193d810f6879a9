/*
 * Common view over product and modifier order items: identity, product data, sum, and the
 * operations to skip marking or change the marking code.
 */
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace ObriRel.SouschefMarking.SdkAdapters
{
    public interface IMarkingOrderItem
    {
        Guid Id { get; }
        Guid ProductId { get; }
        string ProductName { get; }
        decimal ResultSum { get; }
        void SkipMarking(IOrder order, ICredentials credentials);
        void ChangeMarkingCode(string mark, IOrder order, ICredentials credentials);
    }
}
