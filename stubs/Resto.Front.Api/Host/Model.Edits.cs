// Stand-in host (see README, stubs): what an order carries besides its product items — compound (half
// and half) items, modifiers, guests, discounts whose sums reduce the order's result sum, external data,
// comments, order type, combos, clients, delivery data — as the edit session's commands change them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class OrderExternalDataEntry
    {
        public string Key;
        public string Value;
        public bool IsPublic;
        /// <summary>The plugin that added the entry (null: the program): a private one is seen by that plugin only.</summary>
        public string Plugin;

        public bool SeenBy(string plugin) => IsPublic || plugin == null || Plugin == null || Plugin == plugin;
    }

    public partial class OrderModifierItem
    {
        public ProductGroup GroupInfo;
    }

    public partial class OrderProductItem
    {
        public string CommentText;
        public string MarkingCode;
    }

    [Serializable]
    public partial class OrderCompoundItemComponent : IOrderCompoundItemComponent
    {
        public Guid Id { get; set; }
        public Product ProductInfo;
        public IProduct Product => ProductInfo;
        public decimal Price { get; set; }
        /// <summary>The compound item's amount, kept here for the component's cost.</summary>
        public decimal Amount;
        public decimal Cost => Price * Amount;
        public List<OrderModifierItem> ModifierList = new List<OrderModifierItem>();
        public IReadOnlyList<IOrderModifierItem> Modifiers => ModifierList;
        public decimal ResultSum => Cost + ModifierList.Where(m => !m.Deleted).Sum(m => m.Cost);
        public decimal? TaxPercent => ProductInfo?.TaxPercent;
    }

    [Serializable]
    public partial class OrderCompoundItem : IOrderCompoundItem
    {
        public Guid Id { get; set; }
        public OrderGuest GuestInfo;
        public IOrderGuestItem Guest => GuestInfo;
        public Product ProductInfo;
        public IProduct Product => ProductInfo;
        public ProductSize SizeInfo;
        public IProductSize Size => SizeInfo;
        public OrderItemCourse Course;
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
        public DateTime? PrintTime { get; set; }
        public string Comment { get; set; }
        public OrderCompoundItemComponent PrimaryComponentInfo;
        public OrderCompoundItemComponent SecondaryComponentInfo;
        public IOrderCompoundItemComponent PrimaryComponent => PrimaryComponentInfo;
        public IOrderCompoundItemComponent SecondaryComponent => SecondaryComponentInfo;
        public List<OrderModifierItem> CommonModifierList = new List<OrderModifierItem>();
        public IReadOnlyList<IOrderModifierItem> CommonModifiers => CommonModifierList;
        public IEnumerable<OrderCompoundItemComponent> Components => new[] { PrimaryComponentInfo, SecondaryComponentInfo }.Where(c => c != null);
        /// <summary>A half and half item costs the mean of its halves' prices (the whole price with one component).</summary>
        public decimal Price => Components.Any() ? Components.Average(c => c.Price) : 0m;
        public decimal Cost => Price * Amount;
        public decimal ResultSum => Cost + Components.SelectMany(c => c.ModifierList).Concat(CommonModifierList).Where(m => !m.Deleted).Sum(m => m.Cost);
        /// <summary>
        /// Both lists of common modifiers are always empty in this stub, so a half-and-half item
        /// offers no modifier to add. The program lists the modifiers that the item's products
        /// allow.
        /// </summary>
        public IReadOnlyList<IGroupModifier> AvailableCommonGroupModifiers => new List<IGroupModifier>();
        public IReadOnlyList<ISimpleModifier> AvailableCommonSimpleModifiers => new List<ISimpleModifier>();
        OrderItemStatus IOrderRootItem.Status => PrintTime.HasValue ? OrderItemStatus.Cooking : OrderItemStatus.Added;
        /// <summary>
        /// A compound item never has a waiter in this stub, even though the order's WaiterId is
        /// set. In the program an item reports the user who added it.
        /// </summary>
        IUser IOrderRootItem.Waiter => null;

        internal void SetAmount(decimal amount)
        {
            Amount = amount;
            foreach (var component in Components) component.Amount = amount;
        }
    }

    /// <summary>A discount of the order: a percent of its type, a flexible sum, or sums given per item.</summary>
    [Serializable]
    public partial class OrderDiscount : IDiscountItem, IAppliedDiscountItem
    {
        public Guid Id { get; set; }
        public DiscountType DiscountTypeInfo;
        public IDiscountType DiscountType => DiscountTypeInfo;
        public decimal? FlexibleSum;
        /// <summary>Sums given per item (ChangeSelectiveDiscount with sums); otherwise the items it applies to (none = all).</summary>
        public Dictionary<Guid, decimal> FixedSums;
        public List<Guid> SelectedItemIds = new List<Guid>();
        public Dictionary<Guid, decimal> SumByItem = new Dictionary<Guid, decimal>();
        public decimal Sum;
        public IDiscountItem Discount => this;
        public decimal DiscountSum => Sum;
        /// <summary>
        /// No discount here is ever a rounding one. In the program, rounding of the order sum can
        /// show up as a discount.
        /// </summary>
        public bool IsRounding => false;
        public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId => SumByItem;
    }

    [Serializable]
    public partial class OrderCombo : IOrderCombo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        public decimal Price { get; set; }
        public Guid SourceActionId { get; set; }
        public Guid ProgramId { get; set; }
        public Guid GuestId { get; set; }
        public Dictionary<Guid, Guid> ItemsByGroups = new Dictionary<Guid, Guid>();
        public IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups => ItemsByGroups;
        public IProductSize Size => null;
    }

    [Serializable]
    public class Phone : IPhone { public string Value { get; set; } public bool IsMain { get; set; } }

    [Serializable]
    public class Email : IEmail { public string Value { get; set; } public bool IsMain { get; set; } }

    [Serializable]
    public partial class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string CardNumber { get; set; }
        public Guid IikoBizId { get; set; }
        public DateTime? DateCreated;
        public List<Phone> PhoneList = new List<Phone>();
        public List<Email> EmailList = new List<Email>();
        public IReadOnlyList<IPhone> Phones => PhoneList;
        public IReadOnlyList<IEmail> Emails => EmailList;
    }

    [Serializable]
    public partial class DeliveryData
    {
        public int DeliveryId;
        public DeliveryStatus Status = DeliveryStatus.Unconfirmed;
        public DateTime CreateTime;
        public DateTime? ConfirmTime;
        public DateTime? ExpectedDeliverTime;
        public string Phone;
        public string Comment;
        public bool IsSelfService;
        public Guid? ClientId;
        public Guid? CourierId;
        public Guid? MarketingSourceId;
        public AddressDto Address;
    }

    /// <summary>An order made by CreateDeliveryOrder: every copy of an order with delivery data is one.</summary>
    [Serializable]
    public partial class DeliveryOrder : Order, IDeliveryOrder
    {
        public int DeliveryId => Delivery.DeliveryId;
        public DeliveryStatus DeliveryStatus => Delivery.Status;
        public IDeliveryAddress Address => Delivery.AddressInfo;
        public IClient Client => ClientList.FirstOrDefault(c => c.Id == Delivery.ClientId);
        public string Comment => Delivery.Comment;
        /// <summary>
        /// The courier is always null in this stub, even when the delivery data has a CourierId.
        /// The program gives the user who is assigned as courier.
        /// </summary>
        public IUser Courier => null;
        public DateTime CreateTime => Delivery.CreateTime;
        public DateTime ExpectedDeliverTime => Delivery.ExpectedDeliverTime ?? default;
    }

    public partial class Order : IObjectReference
    {
        public List<OrderCompoundItem> CompoundList = new List<OrderCompoundItem>();
        public List<OrderDiscount> DiscountList = new List<OrderDiscount>();
        public List<OrderExternalDataEntry> ExternalDataList = new List<OrderExternalDataEntry>();
        public List<OrderCombo> ComboList = new List<OrderCombo>();
        public List<Client> ClientList = new List<Client>();
        public OrderType OrderTypeInfo;
        public string OriginNameValue;
        public string ExternalNumberValue;
        public DeliveryData Delivery;

        public IEnumerable<IOrderRootItem> RootItems => ItemList.Cast<IOrderRootItem>().Concat(CompoundList);
        public decimal ItemsSum => ItemList.Where(i => !i.Deleted).Sum(i => i.ResultSum) + CompoundList.Where(i => !i.Deleted).Sum(i => i.ResultSum);
        /// <summary>The discounts' sums, never more than the items cost.</summary>
        public decimal DiscountSum { get { RecalculateDiscounts(); return Math.Min(ItemsSum, DiscountList.Sum(d => d.Sum)); } }
        public List<OrderDiscount> CurrentDiscounts { get { RecalculateDiscounts(); return DiscountList; } }

        /// <summary>The entry's value as the plugin sees it (null: the host, which sees every entry).</summary>
        public string TryGetExternalData(string key, string plugin = null) => ExternalDataList.FirstOrDefault(e => e.Key == key && e.SeenBy(plugin))?.Value;

        /// <summary>Recomputes every discount's sum and its split over the items from the items as they are now.</summary>
        public void RecalculateDiscounts()
        {
            var items = ItemList.Where(i => !i.Deleted).Select(i => (i.Id, sum: i.ResultSum))
                .Concat(CompoundList.Where(i => !i.Deleted).Select(i => (i.Id, sum: i.ResultSum))).ToList();
            foreach (var discount in DiscountList)
            {
                if (discount.FixedSums != null)
                {
                    discount.SumByItem = discount.FixedSums.Where(e => items.Any(i => i.Id == e.Key)).ToDictionary(e => e.Key, e => e.Value);
                    discount.Sum = discount.SumByItem.Values.Sum();
                    continue;
                }
                var scope = discount.SelectedItemIds.Count > 0 ? items.Where(i => discount.SelectedItemIds.Contains(i.Id)).ToList() : items;
                var full = scope.Sum(i => i.sum);
                discount.Sum = Math.Round(Math.Min(full, discount.FlexibleSum ?? full * (discount.DiscountTypeInfo?.Percent ?? 0m) / 100m), 2);
                discount.SumByItem = full == 0 ? new Dictionary<Guid, decimal>() : scope.ToDictionary(i => i.Id, i => Math.Round(discount.Sum * i.sum / full, 2));
            }
        }

        // A copy of an order with delivery data comes out as a DeliveryOrder (as the program's delivery orders are).
        object IObjectReference.GetRealObject(StreamingContext context)
        {
            if (Delivery == null || this is DeliveryOrder) return this;
            var delivery = new DeliveryOrder();
            for (var type = typeof(Order); type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(delivery, field.GetValue(this));
            return delivery;
        }
    }
}
