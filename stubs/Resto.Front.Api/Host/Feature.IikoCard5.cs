// Stand-in host (see README, stubs): the order's iikoCard 5 part — the coupon and the manual conditions
// set on it (kept with the order, read back as IikoCard51Info) — and members 024 calls: the
// restaurant's currency, orders with or without the closed ones, SubmitChanges with the session first.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        public string IikoCard5Coupon;
        public List<Guid> IikoCard5ManualConditions = new List<Guid>();
        IIikoCard51Info IOrder.IikoCard51Info => new IikoCard51Info { CouponNumber = IikoCard5Coupon };
    }

    [Serializable]
    public class IikoCard51Info : IIikoCard51Info, IIikoCard51Coupon
    {
        public string CouponNumber;
        public IIikoCard51Coupon Coupon => string.IsNullOrEmpty(CouponNumber) ? null : this;
        public string Number => CouponNumber;
    }

    public partial class Restaurant
    {
        /// <summary>
        /// Only the currency symbol is set here, so every other format setting keeps the
        /// culture-invariant defaults of a new NumberFormatInfo, such as two currency decimal
        /// digits.
        /// </summary>
        Data.Organization.ICurrency Data.Organization.IRestaurant.Currency => new Currency { FormatInfo = new System.Globalization.NumberFormatInfo { CurrencySymbol = CurrencySymbol } };
    }

    [Serializable]
    public class Currency : Data.Organization.ICurrency
    {
        public System.Globalization.NumberFormatInfo FormatInfo { get; set; }
    }

    internal partial class OperationService
    {
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed)
            => GetOrders(includeDeleted).Where(o => includeClosed || o.Status != OrderStatus.Closed).ToList();

        public IEntitiesMap SubmitChanges(IEditSession editSession, ICredentials credentials) => SubmitChanges(credentials, editSession);

        void IOperationService.ChangeOrderIikoCard5Coupon(string coupon, IOrder order, ICredentials credentials)
            => State.Submit(credentials.UserId, new List<EditCommand> { new EditCommand { Kind = "IikoCard5Coupon", OrderId = order.Id, Value = coupon } });

        void IOperationService.ChangeOrderAppliedIikoCard5ManualConditions(IReadOnlyList<Guid> conditions, IOrder order, ICredentials credentials)
            => State.Submit(credentials.UserId, new List<EditCommand> { new EditCommand { Kind = "IikoCard5ManualConditions", OrderId = order.Id, ItemIds = conditions.ToList() } });
    }
}
