// Stand-in host (see README, stubs): delivery orders as the front program's delivery screen works them.
// The operator makes an order a delivery order for a guest found (or made) by phone, with the
// courier delivery order type; the delivery then moves through its statuses (new, waiting, on the way,
// delivered...; closed once its order is paid and closed; cancelled). Every change of an order with
// delivery data raises DeliveryOrderChanged in each plugin's domain, beside OrderChanged, as the
// program does. The first guest added to a delivery order is the delivery's guest.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        /// <summary>The first guest added to a delivery order (CreateDeliveryOrder's client, the delivery screen's guest) is the delivery's.</summary>
        private readonly bool _deliveryEditsRegistered = Edits.After("AddClient", "delivery guest", (s, o, c) =>
        {
            if (o.Delivery != null && o.Delivery.ClientId == null) o.Delivery.ClientId = o.ClientList.Last().Id;
        });
        /// <summary>The order's items not yet sent to the kitchen wait for their cooking.</summary>
        private readonly bool _deliveryItemsRegistered = Edits.After("MakeDelivery", "delivery items wait", (s, o, c) =>
        {
            foreach (var item in o.ItemList.Where(i => i.PrintTime == null)) item.WaitsCooking = true;
        });

        /// <summary>The stored guest with this phone, or a new one (kept in the host's guests).</summary>
        public Client FindOrMakeClient(string phone, string name = null)
        {
            var digits = OperationService.Digits(phone);
            if (digits == "") throw new ArgumentException("A guest's phone is needed.");
            lock (_sync)
            {
                var client = _clients.FirstOrDefault(c => c.PhoneList.Any(p => OperationService.Digits(p.Value) == digits));
                if (client != null) return Copy(client);
            }
            return SaveClient(Clients.NewClient(Guid.NewGuid(), name ?? "Guest " + phone, new[] { new PhoneDto { PhoneValue = phone, IsMain = true } }, null, null));
        }

        /// <summary>The delivery screen: the open order becomes a courier delivery for the guest with this phone.</summary>
        public DeliveryOrder MakeDelivery(Guid userId, Guid orderId, string phone)
        {
            var order = RequireOrder(orderId);
            if (order.Delivery != null) throw new ConstraintViolationException($"Order {order.Number} is already a delivery order.");
            var client = FindOrMakeClient(phone);
            var type = Data.OrderTypes.FirstOrDefault(t => t.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                ?? throw new EntityNotFoundException("No courier delivery order type.");
            var now = DateTime.Now;
            Submit(userId, new List<EditCommand>
            {
                new EditCommand { Kind = "MakeDelivery", OrderId = orderId, Time = now, Time2 = now.AddHours(1), Value = phone },
                new EditCommand { Kind = "SetOrderType", OrderId = orderId, RefId = type.Id },
                new EditCommand { Kind = "AddClient", OrderId = orderId, RefId = client.Id }
            });
            return (DeliveryOrder)TryGetOrder(orderId);
        }

        /// <summary>FrontHost's `delivery &lt;status&gt;`: the status by name (new, waiting, onway, delivered, closed, cancelled...).</summary>
        public DeliveryOrder SetDeliveryStatus(Guid orderId, string status)
            => SetDeliveryStatus(orderId, Enum.TryParse<DeliveryStatus>(status, true, out var s) && !int.TryParse(status, out _) ? s
                : throw new ArgumentException($"no delivery status {status}: {string.Join(", ", Enum.GetNames(typeof(DeliveryStatus)))}"));

        /// <summary>
        /// The delivery moves to a status. A closed or cancelled delivery moves no more; a delivery is
        /// closed only when its order has been paid and closed; an open delivery's order can't be closed
        /// or deleted here.
        /// </summary>
        public DeliveryOrder SetDeliveryStatus(Guid orderId, DeliveryStatus status)
        {
            Order order;
            lock (_sync)
            {
                if (!_orders.TryGetValue(orderId, out order)) throw new EntityNotFoundException($"Order {orderId} not found.");
                var delivery = order.Delivery ?? throw new ConstraintViolationException($"Order {order.Number} is not a delivery order.");
                if (delivery.Status == DeliveryStatus.Closed || delivery.Status == DeliveryStatus.Cancelled)
                    throw new ConstraintViolationException($"The delivery of order {order.Number} is {delivery.Status} already.");
                if (order.Status == OrderStatus.Deleted) throw new ConstraintViolationException($"Order {order.Number} is deleted.");
                if (status == DeliveryStatus.Closed && order.Status != OrderStatus.Closed)
                    throw new ConstraintViolationException($"The delivery of order {order.Number} closes when its order is paid: pay it first.");
                delivery.Status = status;
                if (status == DeliveryStatus.New && delivery.ConfirmTime == null) delivery.ConfirmTime = DateTime.Now;
            }
            NotifyOrder(order, EntityEventType.Updated);
            return (DeliveryOrder)TryGetOrder(orderId);
        }
    }

    public partial class DeliveryOrder
    {
        public override string ToString()
            => $"order {Number} ({Status}): delivery {DeliveryId} {DeliveryStatus}, guest {Client?.Name} {Client?.Phones.FirstOrDefault()?.Value}";
    }

    public partial class PluginDomain
    {
        /// <summary>Every change of a delivery order is also a DeliveryOrderChanged, as the program raises it.</summary>
        public PluginDomain()
        {
            _orderChanged.Subscribe(e =>
            {
                if (e.Entity is IDeliveryOrder delivery)
                    _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(delivery, e.EventType));
            });
        }
    }
}
