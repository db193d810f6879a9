// Stand-in host (see README, stubs): the kitchen. An order's printed items make its kitchen order (one
// per order, numbered as the order); the kitchen (a kitchen display: FrontHost or a test here) moves
// item processing statuses with SetKitchenStatus, or a plugin with ChangeKitchenOrderItemsProcessingStatus.
// Each change raises KitchenOrderChanged and, as the item's status follows it, OrderChanged in every
// plugin's domain. PrintServiceCheque is what the program does when it sends new items to the
// kitchen: BeforeServiceCheque to the plugins (delivered at once; a plugin may refuse by throwing),
// the items printed (ServiceChequePrinted), the kitchen order made or grown.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class KitchenOrder : IKitchenOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public Guid BaseOrderId { get; set; }
        public string OriginName { get; set; }
        public ITable Table { get; set; }
        public List<KitchenOrderItem> ItemList { get; set; } = new List<KitchenOrderItem>();
        public IReadOnlyList<IKitchenOrderCookingItem> Items => ItemList;
    }

    [Serializable]
    public class KitchenOrderItem : IKitchenOrderProductItem
    {
        public Guid Id { get; set; }
        public Guid BaseOrderItemId { get; set; }
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
        public IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; } = new List<IKitchenOrderModifierItem>();
        public bool Deleted { get; set; }
        public Product ProductInfo { get; set; }
        public IProduct Product => ProductInfo;
    }

    /// <summary>Kitchen notifications, delivered in each plugin's domain.</summary>
    public interface IHostKitchenListener
    {
        void BeforeServiceCheque(Order order, List<Guid> itemIds);
        void KitchenOrderChanged(KitchenOrder kitchenOrder, EntityEventType eventType);
    }

    public partial class HostState
    {
        // base order id -> kitchen order id; each printed item holds its processing status
        private readonly Dictionary<Guid, Guid> _kitchenOrderIds = new Dictionary<Guid, Guid>();

        /// <summary>Sends the order's new items to the kitchen.</summary>
        public void PrintServiceCheque(Guid userId, Guid orderId)
        {
            var order = RequireOrder(orderId);
            var items = order.ItemList.Where(i => !i.Deleted && i.PrintTime == null).Select(i => i.Id).ToList();
            if (items.Count == 0) throw new ConstraintViolationException($"Order {order.Number} has no new items to print.");
            CallListeners<IHostKitchenListener>(l => l.BeforeServiceCheque(order, items));
            PrintOrder(userId, orderId);
            bool created;
            lock (_sync)
            {
                created = !_kitchenOrderIds.ContainsKey(orderId);
                if (created) _kitchenOrderIds[orderId] = Guid.NewGuid();
                foreach (var item in _orders[orderId].ItemList.Where(i => items.Contains(i.Id))) item.KitchenStatus = KitchenOrderItemProcessingStatus.Idle;
            }
            RaiseKitchenOrderChanged(orderId, created ? EntityEventType.Created : EntityEventType.Updated);
        }

        /// <summary>The kitchen moves items (all printed items when none are named) to a processing status.</summary>
        public void SetKitchenStatus(Guid orderId, IEnumerable<Guid> itemIds, KitchenOrderItemProcessingStatus status)
        {
            var kitchenOrder = TryGetKitchenOrderByOrder(orderId) ?? throw new EntityNotFoundException($"Order {orderId} has no kitchen order.");
            var ids = itemIds?.ToList() ?? kitchenOrder.ItemList.Select(i => i.BaseOrderItemId).ToList();
            Order order;
            lock (_sync)
            {
                order = _orders[orderId];
                foreach (var id in ids)
                    (order.ItemList.FirstOrDefault(i => i.Id == id && i.KitchenStatus != null) ?? throw new EntityNotFoundException($"Item {id} is not in the kitchen order.")).KitchenStatus = status;
            }
            NotifyOrder(order, EntityEventType.Updated);
            RaiseKitchenOrderChanged(orderId, EntityEventType.Updated);
        }

        public KitchenOrder TryGetKitchenOrderByOrder(Guid orderId)
        {
            var order = TryGetOrder(orderId);
            lock (_sync)
            {
                if (order == null || !_kitchenOrderIds.TryGetValue(orderId, out var id)) return null;
                return new KitchenOrder
                {
                    Id = id, Number = order.Number, BaseOrderId = order.Id, OriginName = ((IOrder)order).OriginName, Table = ((IOrder)order).Tables.FirstOrDefault() ?? (order.Delivery == null ? Data.HostGroup?.DefaultTable : null),
                    ItemList = order.ItemList.Where(i => i.KitchenStatus != null).Select(i => new KitchenOrderItem
                    {
                        Id = i.Id, BaseOrderItemId = i.Id, ProcessingStatus = i.KitchenStatus.Value, Deleted = i.Deleted, ProductInfo = i.ProductInfo
                    }).ToList()
                };
            }
        }

        public KitchenOrder TryGetKitchenOrder(Guid kitchenOrderId)
        {
            Guid orderId;
            lock (_sync) orderId = _kitchenOrderIds.FirstOrDefault(k => k.Value == kitchenOrderId).Key;
            return orderId == Guid.Empty ? null : TryGetKitchenOrderByOrder(orderId);
        }

        private void RaiseKitchenOrderChanged(Guid orderId, EntityEventType type)
        {
            var kitchenOrder = TryGetKitchenOrderByOrder(orderId);
            foreach (var listener in Listeners<IHostKitchenListener>()) Raise(() => listener.KitchenOrderChanged(kitchenOrder, type));
        }
    }

    public partial class PluginDomain : IHostKitchenListener
    {
        void IHostKitchenListener.BeforeServiceCheque(Order order, List<Guid> itemIds)
            => _beforeServiceCheque.OnNext((order, order.ItemList.Where(i => itemIds.Contains(i.Id)).Cast<IOrderCookingItem>().ToList(), PluginContext.Operations, ViewManager));
        void IHostKitchenListener.KitchenOrderChanged(KitchenOrder kitchenOrder, EntityEventType eventType)
            => _kitchenOrderChanged.OnNext(new EntityChangedEventArgs<IKitchenOrder>(kitchenOrder, eventType));
    }

    internal partial class OperationService
    {
        IKitchenOrder IOperationService.GetKitchenOrderById(Guid id) => State.TryGetKitchenOrder(id) ?? throw new EntityNotFoundException($"Kitchen order {id} not found.");

        bool IOperationService.ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IReadOnlyList<IKitchenOrderCookingItem> items, IReadOnlyList<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status)
        {
            State.SetKitchenStatus(kitchenOrder.BaseOrderId, items?.Select(i => i.BaseOrderItemId).ToList(), status);
            return true;
        }
    }
}
