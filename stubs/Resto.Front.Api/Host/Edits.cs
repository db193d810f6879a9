// Stand-in host (see README, stubs): how HostState applies the edit session's further commands
// (guests, compound items, modifiers, comments, external data, discounts, combos, clients, delivery).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        // An instance field initialiser: runs before any HostState is used, after its static fields exist.
        private readonly bool _editsRegistered = Edits.Register();

        private readonly List<Client> _clients = new List<Client>();
        private int _lastDeliveryId;

        public List<Client> GetClients() { lock (_sync) return Copy(_clients); }

        /// <summary>Adds the client, or changes the stored one with the same id.</summary>
        public Client SaveClient(Client client)
        {
            lock (_sync)
            {
                _clients.RemoveAll(c => c.Id == client.Id);
                _clients.Add(Copy(client));
                return Copy(client);
            }
        }

        internal Client FindClient(Guid id) { lock (_sync) return _clients.FirstOrDefault(c => c.Id == id); }
        internal int NextDeliveryId() => ++_lastDeliveryId;
    }

    public static class Clients
    {
        public static Client NewClient(Guid id, string name, IReadOnlyList<PhoneDto> phones, string cardNumber, DateTime? dateCreated) => new Client
        {
            Id = id, Name = name, CardNumber = cardNumber, DateCreated = dateCreated ?? DateTime.Now,
            PhoneList = (phones ?? new List<PhoneDto>()).Select(p => new Phone { Value = p.PhoneValue, IsMain = p.IsMain }).ToList()
        };
    }

    public static class Edits
    {
        private static bool _registered;
        private static readonly HashSet<string> _additions = new HashSet<string>();

        /// <summary>
        /// What a feature does after an edit kind, added once (HostState's field initialisers call this for every
        /// instance), after the base edit kinds are registered.
        /// </summary>
        public static bool After(string kind, string feature, Action<HostState, Order, EditCommand> then)
        {
            Register();
            lock (HostState.EditKinds)
            {
                if (!_additions.Add(feature)) return true;
                var edit = HostState.EditKinds[kind];
                HostState.EditKinds[kind] = (s, o, c) => { edit(s, o, c); then(s, o, c); };
                return true;
            }
        }

        public static bool Register()
        {
            lock (HostState.EditKinds)
            {
                if (_registered) return true;
                _registered = true;
                var k = HostState.EditKinds;
                k["AddGuest"] = (s, o, c) => o.GuestList.Add(new OrderGuest { Id = c.ItemId, Name = c.Name });
                k["RenameGuest"] = (s, o, c) => Find(o.GuestList, c.GuestId, "Guest").Name = c.Name;
                k["SetOrderType"] = (s, o, c) => o.OrderTypeInfo = s.Data.OrderTypes.FirstOrDefault(t => t.Id == c.RefId) ?? throw new EntityNotFoundException($"Order type {c.RefId} not found.");
                k["OriginName"] = (s, o, c) => o.OriginNameValue = c.Name;
                k["ExternalNumber"] = (s, o, c) => o.ExternalNumberValue = c.Name;
                k["AddCompound"] = (s, o, c) =>
                {
                    var product = Product(s, c.ProductId);
                    o.CompoundList.Add(new OrderCompoundItem
                    {
                        Id = c.ItemId, ProductInfo = product, Amount = 1, Course = c.Course,
                        GuestInfo = o.GuestList.FirstOrDefault(g => g.Id == c.GuestId) ?? o.GuestList.FirstOrDefault(),
                        SizeInfo = product.ScaleInfo?.SizeList.FirstOrDefault(z => z.Id == c.SizeId)
                    });
                };
                k["AddPrimaryComponent"] = (s, o, c) =>
                {
                    var compound = Find(o.CompoundList, c.ParentId, "Compound item");
                    if (compound.PrimaryComponentInfo != null) throw new ConstraintViolationException($"Compound item {compound.Id} already has its primary component.");
                    var product = Product(s, c.ProductId);
                    compound.PrimaryComponentInfo = new OrderCompoundItemComponent { Id = c.ItemId, ProductInfo = product, Price = c.OptionalPrice ?? product.Price, Amount = compound.Amount };
                };
                k["AddModifier"] = (s, o, c) =>
                {
                    var product = Product(s, c.ProductId);
                    Modifiers(o, c.ParentId).Add(new OrderModifierItem
                    {
                        Id = c.ItemId, ProductInfo = product, Amount = c.Amount, Price = c.OptionalPrice ?? product.Price,
                        GroupInfo = s.Data.Groups.FirstOrDefault(g => g.Id == c.RefId)
                    });
                };
                k["ModifierAmount"] = (s, o, c) => Find(Modifiers(o, c.ParentId), c.ItemId, "Modifier").Amount = c.Amount;
                k["DeleteModifier"] = (s, o, c) =>
                {
                    var modifiers = Modifiers(o, c.ParentId);
                    var modifier = Find(modifiers, c.ItemId, "Modifier");
                    if (RootItem(o, c.ParentId)?.PrintTime != null) throw new ConstraintViolationException("A modifier of a printed item is deleted with a removal type.");
                    modifiers.Remove(modifier);
                };
                k["DeletePrintedModifier"] = (s, o, c) => Find(Modifiers(o, c.ParentId), c.ItemId, "Modifier").Deleted = true;
                k["CookingAmount"] = (s, o, c) =>
                {
                    if (c.Amount <= 0) throw new ConstraintViolationException("An item's amount must be positive.");
                    var product = o.ItemList.FirstOrDefault(i => i.Id == c.ItemId);
                    if (product != null) product.Amount = c.Amount;
                    else Find(o.CompoundList, c.ItemId, "Item").SetAmount(c.Amount);
                };
                k["CookingSize"] = (s, o, c) =>
                {
                    var product = o.ItemList.FirstOrDefault(i => i.Id == c.ItemId);
                    if (product != null) product.SizeInfo = product.ProductInfo.ScaleInfo?.SizeList.FirstOrDefault(z => z.Id == c.SizeId) ?? throw new EntityNotFoundException($"Size {c.SizeId} not found.");
                    else { var compound = Find(o.CompoundList, c.ItemId, "Item"); compound.SizeInfo = compound.ProductInfo.ScaleInfo?.SizeList.FirstOrDefault(z => z.Id == c.SizeId); }
                };
                k["ItemComment"] = (s, o, c) =>
                {
                    var product = o.ItemList.FirstOrDefault(i => i.Id == c.ItemId);
                    if (product != null) product.CommentText = c.Comment;
                    else Find(o.CompoundList, c.ItemId, "Item").Comment = c.Comment;
                };
                k["MarkingCode"] = (s, o, c) => Find(o.ItemList, c.ItemId, "Item").MarkingCode = c.Value;
                k["AddExternalData"] = (s, o, c) =>
                {
                    o.ExternalDataList.RemoveAll(e => e.Key == c.Key && e.SeenBy(c.Plugin));
                    o.ExternalDataList.Add(new OrderExternalDataEntry { Key = c.Key, Value = c.Value, IsPublic = c.Flag, Plugin = c.Plugin });
                };
                k["DeleteExternalData"] = (s, o, c) => o.ExternalDataList.RemoveAll(e => e.Key == c.Key && e.SeenBy(c.Plugin));
                k["AddDiscount"] = (s, o, c) =>
                {
                    var type = DiscountType(s, c);
                    if (c.OptionalPrice < 0) throw new ConstraintViolationException("A discount sum can't be negative.");
                    o.DiscountList.Add(new OrderDiscount { Id = c.ItemId, DiscountTypeInfo = type, FlexibleSum = c.OptionalPrice });
                };
                k["DeleteDiscount"] = (s, o, c) =>
                {
                    var removed = c.ItemId != Guid.Empty ? o.DiscountList.RemoveAll(d => d.Id == c.ItemId) : o.DiscountList.RemoveAll(d => d.DiscountTypeInfo?.Id == c.RefId);
                    if (removed == 0) throw new EntityNotFoundException($"Discount {(c.ItemId != Guid.Empty ? c.ItemId : c.RefId)} not found in order {o.Number}.");
                };
                k["SelectiveDiscount"] = (s, o, c) =>
                {
                    var discount = o.DiscountList.FirstOrDefault(d => d.DiscountTypeInfo?.Id == c.RefId);
                    if (discount == null) o.DiscountList.Add(discount = new OrderDiscount { Id = Guid.NewGuid(), DiscountTypeInfo = DiscountType(s, c) });
                    foreach (var id in c.Sums?.Keys ?? (IEnumerable<Guid>)c.ItemIds)
                        if (RootItem(o, id) == null) throw new EntityNotFoundException($"Item {id} not found in order {o.Number}.");
                    discount.FixedSums = c.Sums;
                    discount.SelectedItemIds = c.ItemIds ?? new List<Guid>();
                };
                k["AddCombo"] = (s, o, c) =>
                {
                    foreach (var id in c.Map.Values)
                        if (RootItem(o, id) == null) throw new EntityNotFoundException($"Item {id} of combo {c.Name} not found in order {o.Number}.");
                    o.ComboList.Add(new OrderCombo
                    {
                        Id = c.ItemId, Name = c.Name, Amount = (int)c.Amount, Price = c.Price, SourceActionId = c.RefId, ProgramId = c.RefId2,
                        GuestId = c.GuestId != Guid.Empty ? c.GuestId : o.GuestList.FirstOrDefault()?.Id ?? Guid.Empty, ItemsByGroups = c.Map
                    });
                };
                k["ComboAmount"] = (s, o, c) => Find(o.ComboList, c.ItemId, "Combo").Amount = (int)c.Amount;
                k["DeleteCombo"] = (s, o, c) => o.ComboList.Remove(Find(o.ComboList, c.ItemId, "Combo"));
                k["AddClient"] = (s, o, c) =>
                {
                    var client = s.FindClient(c.RefId) ?? (c.ClientData != null ? s.SaveClient(c.ClientData) : throw new EntityNotFoundException($"Client {c.RefId} not found."));
                    o.ClientList.RemoveAll(x => x.Id == client.Id);
                    o.ClientList.Add(HostState.Copy(client));
                };
                k["RemoveClient"] = (s, o, c) => o.ClientList.Remove(Find(o.ClientList, c.RefId, "Client"));
                k["MakeDelivery"] = (s, o, c) => o.Delivery = new DeliveryData
                {
                    DeliveryId = c.Number ?? s.NextDeliveryId(), CreateTime = c.Time ?? DateTime.Now, Phone = c.Value, Address = c.Address,
                    ExpectedDeliverTime = c.Time2, Comment = c.Comment, IsSelfService = c.Flag, CourierId = null
                };
                k["DeliveryConfirmTime"] = (s, o, c) => Delivery(o).ConfirmTime = c.Time;
                k["DeliveryExpectedTime"] = (s, o, c) => Delivery(o).ExpectedDeliverTime = c.Time;
                k["DeliveryMarketingSource"] = (s, o, c) => Delivery(o).MarketingSourceId = c.RefId;
                k["DeliveryPhone"] = (s, o, c) => Delivery(o).Phone = c.Value;
                k["DeliveryStatus"] = (s, o, c) => { Delivery(o).Status = (DeliveryStatus)(int)c.Amount; Delivery(o).Comment = c.Comment ?? Delivery(o).Comment; };
                return true;
            }
        }

        private static T Find<T>(IEnumerable<T> items, Guid id, string what) where T : class, Data.Common.IEntity
            => items.FirstOrDefault(i => i.Id == id) ?? throw new EntityNotFoundException($"{what} {id} not found.");

        private static Product Product(HostState s, Guid id)
            => s.Data.Products.FirstOrDefault(p => p.Id == id) ?? throw new EntityNotFoundException($"Product {id} not found.");

        private static DiscountType DiscountType(HostState s, EditCommand c)
            => s.Data.DiscountTypes.FirstOrDefault(t => t.Id == c.RefId) ?? new DiscountType { Id = c.RefId, Name = c.Name };

        private static DeliveryData Delivery(Order o)
            => o.Delivery ?? throw new ConstraintViolationException($"Order {o.Number} is not a delivery order.");

        private static IOrderRootItem RootItem(Order o, Guid id) => o.RootItems.FirstOrDefault(i => i.Id == id);

        /// <summary>The modifiers of a product item, of a compound item (its common ones) or of a compound item's component.</summary>
        private static List<OrderModifierItem> Modifiers(Order o, Guid ownerId)
        {
            var product = o.ItemList.FirstOrDefault(i => i.Id == ownerId);
            if (product != null) return product.Modifiers;
            var compound = o.CompoundList.FirstOrDefault(i => i.Id == ownerId);
            if (compound != null) return compound.CommonModifierList;
            var component = o.CompoundList.SelectMany(i => i.Components).FirstOrDefault(x => x.Id == ownerId);
            return component?.ModifierList ?? throw new EntityNotFoundException($"Item {ownerId} not found in order {o.Number}.");
        }
    }
}
