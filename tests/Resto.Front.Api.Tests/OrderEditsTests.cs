using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;

public class OrderEditsTests
{
    private static readonly Product Pizza = new Product { Id = Guid.NewGuid(), Name = "Pizza", Price = 500 };
    private static readonly Product Cheese = new Product { Id = Guid.NewGuid(), Name = "Cheese", Price = 50 };
    private static readonly DiscountType TenPercent = new DiscountType { Id = Guid.NewGuid(), Name = "10%", Percent = 10 };
    private readonly HostState _state = new HostState(new HostData { Products = { Pizza, Cheese }, DiscountTypes = { TenPercent } });

    private Order Submit(Action<EditSession> change)
    {
        var session = new EditSession();
        change(session);
        return _state.Submit(Guid.Empty, session.Commands).Orders.Values.Single();
    }

    [Fact]
    public void ModifiersAndHalvesCountInTheSumAndDiscountsReduceIt()
    {
        var order = Submit(s =>
        {
            var o = s.CreateOrder();
            var item = s.AddOrderProductItem(2, Pizza, o, null, null);
            s.AddOrderModifierItem(1, Cheese, null, o, item, null, 40m);
            var half = s.AddOrderCompoundItem(Pizza, o, null, null);
            s.AddPrimaryComponent(Pizza, o, half, 300m);
        });
        Assert.Equal(1000 + 40 + 300, order.FullSum);

        order = Submit(s => s.AddDiscount(TenPercent, order));
        Assert.Equal(1340 - 134, order.ResultSum);
        order = Submit(s => s.AddFlexibleSumDiscount(2000, TenPercent, order));
        Assert.Equal(0, order.ResultSum);
        order = Submit(s => { foreach (var d in ((IOrder)order).Discounts) s.DeleteDiscount(d, order); });
        Assert.Equal(1340, order.ResultSum);
    }

    [Fact]
    public void ADeliveryOrderComesBackAsOne()
    {
        var order = Submit(s => s.CreateDeliveryOrder(null, DateTime.Now, "+70000000000", null, null, null, null));
        Assert.IsAssignableFrom<IDeliveryOrder>(order);
        Assert.IsAssignableFrom<IDeliveryOrder>(_state.TryGetOrder(order.Id));
    }
}
