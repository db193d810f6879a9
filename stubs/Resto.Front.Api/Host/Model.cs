// Stand-in host (see README, stubs): the in-memory entities behind the API's data interfaces.
// They are [Serializable]: a plugin in its own AppDomain gets a copy, as a snapshot of the moment.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public partial class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    [Serializable]
    public partial class Credentials : ICredentials
    {
        public Guid UserId { get; set; }
    }

    [Serializable]
    public partial class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        /// <summary>
        /// Not serialized, so in a plugin's copy Parent and TryGetParent give null even when
        /// ParentId is set, unlike the real group.
        /// </summary>
        [NonSerialized] internal ProductGroup ParentGroup;
        public IProductGroup Parent => ParentGroup;
    }

    [Serializable]
    public partial class ProductSize : IProductSize
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }

    [Serializable]
    public partial class ProductScale : IProductScale
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ProductSize> SizeList { get; set; } = new List<ProductSize>();
        public IProductSize DefaultSize => SizeList.FirstOrDefault(s => s.IsDefault) ?? SizeList.FirstOrDefault();
        public IReadOnlyList<IProductSize> Sizes => SizeList;
    }

    [Serializable]
    public partial class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public decimal Price { get; set; }
        public Guid? GroupId { get; set; }
        public ProductScale ScaleInfo { get; set; }
        public ProductGroup Group { get; set; }
        public IProductGroup Parent => Group;
        public IProductScale Scale => ScaleInfo;
    }

    [Serializable]
    public partial class RemovalType : IRemovalType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public WriteoffType WriteoffType { get; set; }
    }

    [Serializable]
    public partial class OrderGuest : IOrderGuestItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public partial class OrderModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; }
        public Product ProductInfo { get; set; }
        public IProduct Product => ProductInfo;
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal Cost => Amount * Price;
        public bool Deleted { get; set; }
    }

    [Serializable]
    public partial class OrderProductItem : IOrderProductItem
    {
        public Guid Id { get; set; }
        public OrderGuest GuestInfo { get; set; }
        public IOrderGuestItem Guest => GuestInfo;
        public Product ProductInfo { get; set; }
        public IProduct Product => ProductInfo;
        public ProductSize SizeInfo { get; set; }
        public IProductSize Size => SizeInfo;
        public OrderItemCourse Course { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal Cost => Amount * Price;
        public decimal ResultSum => Cost + Modifiers.Where(m => !m.Deleted).Sum(m => m.Cost);
        public bool Deleted { get; set; }
        public DateTime? PrintTime { get; set; }
        /// <summary>The kitchen's processing status, once the item is sent to the kitchen.</summary>
        public KitchenOrderItemProcessingStatus? KitchenStatus { get; set; }
        /// <summary>An item of a delivery order waits for its cooking until it is sent to the kitchen.</summary>
        public bool WaitsCooking { get; set; }
        public List<OrderModifierItem> Modifiers { get; set; } = new List<OrderModifierItem>();
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => Modifiers;
    }

    [Serializable]
    public partial class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public List<OrderProductItem> ItemList { get; set; } = new List<OrderProductItem>();
        public IReadOnlyList<IOrderRootItem> Items => RootItems.ToList();
        public List<OrderGuest> GuestList { get; set; } = new List<OrderGuest>();
        public IReadOnlyList<IOrderGuestItem> Guests => GuestList;
        public decimal FullSum => ItemsSum;
        public decimal ResultSum => FullSum - DiscountSum;
        public Guid? StornedOrderId { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime? CloseTime { get; set; }
    }
}
