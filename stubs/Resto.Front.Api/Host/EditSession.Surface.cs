// Stand-in host (see README, stubs): the rest of the edit session. Each call records one EditCommand;
// HostState applies them on submit (the kinds are registered in Edits.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    public partial class EditCommand
    {
        public string Name, Key, Value;
        /// <summary>The plugin that made the change.</summary>
        public string Plugin = PluginDomain.Current?.PluginName;
        public bool Flag;
        /// <summary>An entity the change refers to (discount, order or client type, client, marketing source...).</summary>
        public Guid RefId, RefId2;
        /// <summary>The item a modifier or component belongs to.</summary>
        public Guid ParentId;
        public decimal? OptionalPrice;
        public int? Number;
        public DateTime? Time, Time2;
        public Dictionary<Guid, decimal> Sums;
        public Dictionary<Guid, Guid> Map;
        public AddressDto Address;
        public Client ClientData;
    }

    [Serializable] public class NewGuestStub : INewOrderGuestItemStub { public NewGuestStub(Guid id) { Id = id; } public Guid Id { get; } }
    [Serializable] public class NewCompoundItemStub : INewOrderCompoundItemStub { public NewCompoundItemStub(Guid id) { Id = id; } public Guid Id { get; } }
    [Serializable] public class NewComponentStub : INewOrderCompoundItemComponentStub { public NewComponentStub(Guid id) { Id = id; } public Guid Id { get; } }
    [Serializable] public class NewModifierStub : INewOrderModifierItemStub { public NewModifierStub(Guid id) { Id = id; } public Guid Id { get; } }
    [Serializable] public class NewComboStub : INewOrderComboStub { public NewComboStub(Guid id) { Id = id; } public Guid Id { get; } }
    [Serializable] public class NewDeliveryOrderStub : INewDeliveryOrderStub { public NewDeliveryOrderStub(Guid id) { Id = id; } public Guid Id { get; } }

    /// <summary>A client made in a session; it is created with the first order of the session that gets it.</summary>
    [Serializable]
    public class NewClientStub : INewClientStub
    {
        public NewClientStub(Client data) { Data = data; }
        public Client Data { get; }
        public Guid Id => Data.Id;
    }

    public partial class EditSession
    {
        public bool HasChanges => Commands.Count > 0;

        private void Record(string kind, IEntityStub order, EditCommand command)
        {
            command.Kind = kind;
            command.OrderId = order?.Id ?? throw new ArgumentNullException(nameof(order));
            Commands.Add(command);
        }

        private Guid RecordNew(string kind, IEntityStub order, EditCommand command)
        {
            command.ItemId = Guid.NewGuid();
            Record(kind, order, command);
            return command.ItemId;
        }

        public INewOrderGuestItemStub AddOrderGuest(string name, IOrderStub order)
            => new NewGuestStub(RecordNew("AddGuest", order, new EditCommand { Name = name }));

        public void RenameOrderGuest(Guid guestId, string name, IOrderStub order)
            => Record("RenameGuest", order, new EditCommand { GuestId = guestId, Name = name });

        public void SetOrderType(IOrderType orderType, IOrderStub order)
            => Record("SetOrderType", order, new EditCommand { RefId = orderType?.Id ?? Guid.Empty });

        public void ChangeOrderOriginName(string originName, IOrderStub order)
            => Record("OriginName", order, new EditCommand { Name = originName });

        public INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size, OrderItemCourse course = OrderItemCourse.Unspecified)
            => new NewCompoundItemStub(RecordNew("AddCompound", order, new EditCommand { ProductId = product.Id, GuestId = guest?.Id ?? Guid.Empty, SizeId = size?.Id ?? Guid.Empty, Course = course }));

        public INewOrderCompoundItemComponentStub AddPrimaryComponent(IProduct product, IOrderStub order, IOrderCompoundItemStub compoundItem, decimal? price = null)
            => new NewComponentStub(RecordNew("AddPrimaryComponent", order, new EditCommand { ProductId = product.Id, ParentId = compoundItem.Id, OptionalPrice = price }));

        private INewOrderModifierItemStub AddModifier(decimal amount, IProduct product, IProductGroup productGroup, IOrderStub order, IEntityStub owner, decimal? price)
            => new NewModifierStub(RecordNew("AddModifier", order, new EditCommand
            {
                Amount = amount, ProductId = product.Id, RefId = productGroup?.Id ?? Guid.Empty,
                ParentId = owner?.Id ?? throw new ArgumentNullException(nameof(owner)), OptionalPrice = price
            }));

        /// <summary>
        /// All three overloads drop parentModifier, so a nested modifier is attached directly to
        /// the owner item's list. The real session places it under that parent modifier.
        /// </summary>
        public INewOrderModifierItemStub AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup = null, IOrderStub orderStub = null,
            IEntityStub orderItemStub = null, IOrderModifierItemStub parentModifier = null, decimal? price = null)
            => AddModifier(amount, product, productGroup, orderStub, orderItemStub, price);

        public INewOrderModifierItemStub AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup = null, IOrderStub orderStub = null,
            IOrderCompoundItemStub cookingItemCompound = null, IOrderModifierItemStub parentModifier = null, decimal? price = null)
            => AddModifier(amount, product, productGroup, orderStub, cookingItemCompound, price);

        public INewOrderModifierItemStub AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup = null, IOrderStub orderStub = null,
            IOrderCompoundItemComponentStub primaryComponent = null, IOrderModifierItemStub parentModifier = null, decimal? price = null)
            => AddModifier(amount, product, productGroup, orderStub, primaryComponent, price);

        public void ChangeOrderModifierItemAmount(decimal amount, IOrderStub order, IOrderCookingItemStub item, IOrderModifierItemStub modifier)
            => Record("ModifierAmount", order, new EditCommand { ParentId = item.Id, ItemId = modifier.Id, Amount = amount });

        public void DeleteOrderModifierItem(IOrderStub order, IOrderCookingItemStub item, IOrderModifierItemStub modifier)
            => Record("DeleteModifier", order, new EditCommand { ParentId = item.Id, ItemId = modifier.Id });

        /// <summary>
        /// Of writeoffOptions, only its Writeoff flag is kept; a null options object counts as no
        /// write-off.
        /// </summary>
        public void DeletePrintedOrderModifierItem(string comment, WriteoffOptions writeoffOptions, IOrderStub order, IOrderCookingItemStub item, IOrderModifierItemStub modifier)
            => Record("DeletePrintedModifier", order, new EditCommand { ParentId = item.Id, ItemId = modifier.Id, Comment = comment, Flag = writeoffOptions?.Writeoff ?? false });

        public void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, IOrderStub order)
            => Record("CookingAmount", order, new EditCommand { ItemId = item.Id, Amount = amount });

        public void ChangeOrderCookingItemSize(IProductSize size, IOrderCookingItemStub item, IOrderStub order)
            => Record("CookingSize", order, new EditCommand { ItemId = item.Id, SizeId = size?.Id ?? Guid.Empty });

        public void ChangeOrderItemComment(string comment, IOrderStub order, IOrderCookingItemStub item)
            => Record("ItemComment", order, new EditCommand { ItemId = item.Id, Comment = comment });

        public void ChangeOrderItemMarkingCode(string markingCode, IOrderStub order, IOrderProductItemStub item)
            => Record("MarkingCode", order, new EditCommand { ItemId = item.Id, Value = markingCode });

        public void AddOrderExternalData(string key, string value, bool scWideSession, IOrderStub orderPredicate)
            => Record("AddExternalData", orderPredicate, new EditCommand { Key = key, Value = value, Flag = scWideSession });

        public void AddOrderExternalData(string key, ExternalDataItem item, IOrderStub order)
            => AddOrderExternalData(key, item.Value, item.IsPublic, order);

        public void DeleteOrderExternalData(string key, IOrderStub order)
            => Record("DeleteExternalData", order, new EditCommand { Key = key });

        public void AddDiscount(IDiscountType discountType, IOrderStub order)
            => RecordNew("AddDiscount", order, new EditCommand { RefId = discountType.Id, Name = discountType.Name });

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrderStub order)
            => RecordNew("AddDiscount", order, new EditCommand { RefId = discountType.Id, Name = discountType.Name, OptionalPrice = sum });

        public void DeleteDiscount(IDiscountItem discountItem, IOrderStub order)
            => Record("DeleteDiscount", order, new EditCommand { ItemId = discountItem.Id });

        /// <summary>Removes the order's discounts of this type.</summary>
        public void DeleteDiscount(IDiscountType discountType, IOrderStub order)
            => Record("DeleteDiscount", order, new EditCommand { RefId = discountType.Id });

        public void ChangeSelectiveDiscount(IReadOnlyList<(Guid orderItemId, decimal discountSum)> discountSums, IDiscountType discountType, IOrderStub order)
            => Record("SelectiveDiscount", order, new EditCommand { RefId = discountType.Id, Name = discountType.Name, Sums = discountSums.GroupBy(s => s.orderItemId).ToDictionary(g => g.Key, g => g.Sum(s => s.discountSum)) });

        /// <summary>The discount of this type applies to these items only.</summary>
        public void ChangeSelectiveDiscount(IReadOnlyList<IOrderProductItem> selectedItems, IDiscountType discountType, IOrderStub order)
            => Record("SelectiveDiscount", order, new EditCommand { RefId = discountType.Id, Name = discountType.Name, ItemIds = selectedItems.Select(i => i.Id).ToList() });

        public INewOrderComboStub AddOrderCombo(Guid id, string name, int amount, decimal price, Guid sourceActionId, Guid programId,
            IReadOnlyDictionary<Guid, IOrderCookingItemStub> itemsByGroups, IOrderStub order, IOrderGuestItemStub guest)
        {
            Record("AddCombo", order, new EditCommand
            {
                ItemId = id, Name = name, Amount = amount, Price = price, RefId = sourceActionId, RefId2 = programId, GuestId = guest?.Id ?? Guid.Empty,
                Map = itemsByGroups.ToDictionary(e => e.Key, e => e.Value.Id)
            });
            return new NewComboStub(id);
        }

        public void ChangeComboAmount(int amount, IOrderCombo combo, IOrderStub order)
            => Record("ComboAmount", order, new EditCommand { ItemId = combo.Id, Amount = amount });

        public void DeleteOrderCombo(IOrderCombo combo, IOrderStub order)
            => Record("DeleteCombo", order, new EditCommand { ItemId = combo.Id });

        public INewClientStub CreateClient(Guid id, string name, IReadOnlyList<PhoneDto> phones, string cardNumber, DateTime? dateCreated)
            => new NewClientStub(Clients.NewClient(id, name, phones, cardNumber, dateCreated));

        public void AddClientToOrder(IClientStub client, IOrderStub order)
            => Record("AddClient", order, new EditCommand { RefId = client.Id, ClientData = (client as NewClientStub)?.Data });

        public void RemoveOrderClient(IClientStub client, IOrderStub order)
            => Record("RemoveClient", order, new EditCommand { RefId = client.Id });

        public INewDeliveryOrderStub CreateDeliveryOrder(int? number, DateTime createTime, string phone, AddressDto address, DateTime? expectedDeliverTime,
            IOrderType orderType, IClientStub client, IUser user = null, string comment = null, bool isSelfService = false)
        {
            var order = CreateOrder();
            Record("MakeDelivery", order, new EditCommand
            {
                Number = number, Time = createTime, Value = phone, Address = address, Time2 = expectedDeliverTime, Comment = comment, Flag = isSelfService,
                RefId2 = user?.Id ?? Guid.Empty
            });
            if (orderType != null) SetOrderType(orderType, order);
            if (client != null) AddClientToOrder(client, order);
            return new NewDeliveryOrderStub(order.Id);
        }

        public void ChangeDeliveryConfirmTime(DateTime? confirmTime, IDeliveryOrderStub deliveryOrder)
            => Record("DeliveryConfirmTime", deliveryOrder, new EditCommand { Time = confirmTime });

        public void ChangeDeliveryExpectedDeliverTime(DateTime? expectedDeliverTime, IDeliveryOrderStub deliveryOrder)
            => Record("DeliveryExpectedTime", deliveryOrder, new EditCommand { Time = expectedDeliverTime });

        public void ChangeDeliveryMarketingSource(IDeliveryOrderStub deliveryOrder, IMarketingSource marketingSource)
            => Record("DeliveryMarketingSource", deliveryOrder, new EditCommand { RefId = marketingSource?.Id ?? Guid.Empty });

        public void ChangeOrderExternalNumber(string externalNumber, IOrderStub order)
            => Record("ExternalNumber", order, new EditCommand { Name = externalNumber });
    }

    public partial class EntitiesMap
    {
        private IEnumerable<IOrderRootItem> RootItems => Orders.Values.SelectMany(o => o.RootItems);
        public IOrder Get(IOrderStub stub) => Orders.TryGetValue(stub.Id, out var order) ? order : throw new Exceptions.EntityNotFoundException($"Order {stub.Id} was not changed in this session.");
        public IOrderProductItem Get(IOrderProductItemStub stub) => Orders.Values.SelectMany(o => o.ItemList).First(i => i.Id == stub.Id);
        public IOrderProductItem Get(INewOrderProductItemStub stub) => Get((IOrderProductItemStub)stub);
        public IOrderCompoundItem Get(INewOrderCompoundItemStub stub) => Orders.Values.SelectMany(o => o.CompoundList).First(i => i.Id == stub.Id);
        public IOrderRootItem Get(INewOrderRootItemStub stub) => RootItems.First(i => i.Id == stub.Id);
        public IOrderGuestItem Get(INewOrderGuestItemStub stub) => Orders.Values.SelectMany(o => o.GuestList).First(g => g.Id == stub.Id);
        public IClient Get(IClientStub stub) => Orders.Values.SelectMany(o => o.ClientList).First(c => c.Id == stub.Id);
    }
}
