// Stand-in host (see README, stubs): an edit session records changes; HostState applies them on submit.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public partial class EditCommand
    {
        public string Kind;
        public Guid OrderId, ItemId, ProductId, SizeId, GuestId;
        public decimal Amount, Price;
        public OrderItemCourse Course;
        public string Comment;
        public List<Guid> ItemIds;
    }

    [Serializable]
    public partial class EntityStub : INewOrderItemStub, INewOrderStub
    {
        public EntityStub(Guid id) { Id = id; }
        public Guid Id { get; }
    }

    [Serializable]
    public partial class EditSession : IEditSession
    {
        public List<EditCommand> Commands { get; } = new List<EditCommand>();

        private EntityStub Add(EditCommand command, Guid id)
        {
            command.ItemId = id;
            Commands.Add(command);
            return new EntityStub(id);
        }

        public INewOrderStub CreateOrder(object table = null)
            => table is Data.Organization.Sections.ITable at ? CreateOrder(new[] { at }, null) : Add(new EditCommand { Kind = "CreateOrder" }, Guid.NewGuid());

        public INewOrderItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size = null, OrderItemCourse course = OrderItemCourse.Unspecified)
            => AddItem(amount, product, order.Id, guest, size, course);

        private INewOrderItemStub AddItem(decimal amount, IProduct product, Guid orderId, IOrderGuestItemStub guest, IProductSize size, OrderItemCourse course)
            => Add(new EditCommand { Kind = "AddProduct", OrderId = orderId, ProductId = product.Id, Amount = amount, GuestId = guest?.Id ?? Guid.Empty, SizeId = size?.Id ?? Guid.Empty, Course = course }, Guid.NewGuid());

        public void ChangeOrderItemAmount(decimal amount, IOrderRootItem item, IOrderStub order)
            => Commands.Add(new EditCommand { Kind = "Amount", OrderId = order.Id, ItemId = item.Id, Amount = amount });

        public void SetOpenPrice(decimal price, IOrderProductItemStub item, IOrderStub order)
            => Commands.Add(new EditCommand { Kind = "Price", OrderId = order.Id, ItemId = item.Id, Price = price });

        public void DeleteOrderItem(IOrderStub order, IOrderRootItem item)
            => Commands.Add(new EditCommand { Kind = "Delete", OrderId = order.Id, ItemId = item.Id });

        /// <summary>
        /// This stub ignores writeoffOptions, so the recorded command carries no write-off choice
        /// for the removed items. The real session acts on that choice.
        /// </summary>
        public void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrderStub order, IReadOnlyList<IOrderRootItem> items)
            => Commands.Add(new EditCommand { Kind = "DeletePrinted", OrderId = order.Id, Comment = comment, ItemIds = items.Select(i => i.Id).ToList() });
    }

    [Serializable]
    public partial class EntitiesMap : IEntitiesMap
    {
        public Dictionary<Guid, Order> Orders { get; } = new Dictionary<Guid, Order>();
        public IOrder Get(INewOrderStub stub) => Orders[stub.Id];
        public IOrderProductItem Get(INewOrderItemStub stub) => Orders.Values.SelectMany(o => o.ItemList).First(i => i.Id == stub.Id);
    }
}
