// Stand-in host (see README, stubs): reserves and banquets as the front program keeps them. A reserve is
// made for a guest (found or made by phone); made while an order is open, it is a banquet with that
// order. It is new, then started when the guests come, then closed; a banquet closes when its order is
// paid and closed (not before); a cancelled reserve is closed with a cancel reason. Each change raises
// ReserveChanged in every plugin's domain with a snapshot of the reserve, its guest and its order.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class Reserve : IReserve
    {
        public Guid Id { get; set; }
        public int Number;
        public ReserveStatus Status { get; set; }
        public string CancelReason { get; set; }
        public Guid ClientId;
        public Guid? OrderId;
        public DateTime EstimatedStartTime;
        public Client ClientInfo;
        public Order OrderInfo;
        public IClient Client => ClientInfo;
        public IOrder Order => OrderInfo;

        public override string ToString()
            => $"{(OrderId.HasValue ? "banquet" : "reserve")} {Number} {Status}{(CancelReason != null ? " (cancelled: " + CancelReason + ")" : "")}, guest {ClientInfo?.Name} {ClientInfo?.Phones.FirstOrDefault()?.Value}"
               + (OrderInfo != null ? $", order {OrderInfo.Number} ({OrderInfo.Status}) {OrderInfo.ResultSum:0.00}" : "");
    }

    /// <summary>Reserve notifications, delivered in each plugin's domain.</summary>
    public interface IHostReserveListener
    {
        void ReserveChanged(Reserve reserve, EntityEventType eventType);
    }

    public partial class HostState
    {
        private readonly List<Reserve> _reserves = new List<Reserve>();
        private BanquetCloser _banquetCloser;

        /// <summary>A reserve for the guest with this phone; with an order, a banquet with that order.</summary>
        public Reserve CreateReserve(Guid? orderId, string phone, string name = null, DateTime? start = null)
        {
            var client = FindOrMakeClient(phone, name);
            Reserve reserve;
            lock (_sync)
            {
                if (orderId is Guid id)
                {
                    var order = _orders.TryGetValue(id, out var o) ? o : throw new EntityNotFoundException($"Order {id} not found.");
                    if (order.Status != OrderStatus.New && order.Status != OrderStatus.Bill) throw new ConstraintViolationException($"Order {order.Number} is {order.Status}: a banquet needs an open order.");
                    if (_reserves.Any(r => r.OrderId == id)) throw new ConstraintViolationException($"Order {order.Number} is a banquet's order already.");
                }
                reserve = new Reserve { Id = Guid.NewGuid(), Number = _reserves.Count + 1, Status = ReserveStatus.New, ClientId = client.Id, OrderId = orderId, EstimatedStartTime = start ?? DateTime.Now.AddHours(1) };
                _reserves.Add(reserve);
                if (_banquetCloser == null) AddListener(_banquetCloser = new BanquetCloser(this));
            }
            return NotifyReserve(reserve, EntityEventType.Created);
        }

        /// <summary>FrontHost's `reserve start|close|cancel [reason]`: the banquet of the open order, else the last reserve not closed.</summary>
        public Reserve ChangeReserve(Guid? orderId, string action, string reason = null)
        {
            Reserve reserve;
            lock (_sync)
                reserve = _reserves.LastOrDefault(r => orderId != null && r.OrderId == orderId)
                    ?? _reserves.LastOrDefault(r => r.Status != ReserveStatus.Closed) ?? throw new EntityNotFoundException("No reserve to change: reserve new <phone>.");
            switch (action)
            {
                case "start": return SetReserveStatus(reserve.Id, ReserveStatus.Started);
                case "close": return SetReserveStatus(reserve.Id, ReserveStatus.Closed);
                case "cancel": return CancelReserve(reserve.Id, reason ?? "cancelled by the cashier");
                default: throw new ArgumentException("reserve new <phone> [name] | start | close | cancel [reason]");
            }
        }

        /// <summary>The guests came (Started) or the reserve closes; a banquet closes only with its order paid and closed.</summary>
        public Reserve SetReserveStatus(Guid reserveId, ReserveStatus status)
        {
            if (status != ReserveStatus.Started && status != ReserveStatus.Closed) throw new ArgumentException($"A reserve is set Started or Closed, not {status}.");
            Reserve reserve;
            lock (_sync)
            {
                reserve = FindReserve(reserveId);
                if (status == ReserveStatus.Started && reserve.Status != ReserveStatus.New) throw new ConstraintViolationException($"Reserve {reserve.Number} is {reserve.Status}: only a new reserve starts.");
                if (reserve.OrderId is Guid id && status == ReserveStatus.Closed && _orders[id].Status != OrderStatus.Closed)
                    throw new ConstraintViolationException($"Banquet {reserve.Number} closes when its order {_orders[id].Number} is paid: pay it first.");
                reserve.Status = status;
            }
            return NotifyReserve(reserve, EntityEventType.Updated);
        }

        /// <summary>The reserve is cancelled: closed, with the reason.</summary>
        public Reserve CancelReserve(Guid reserveId, string reason)
        {
            Reserve reserve;
            lock (_sync)
            {
                reserve = FindReserve(reserveId);
                reserve.Status = ReserveStatus.Closed;
                reserve.CancelReason = string.IsNullOrEmpty(reason) ? throw new ArgumentException("A cancel reason is needed.") : reason;
            }
            return NotifyReserve(reserve, EntityEventType.Updated);
        }

        private Reserve FindReserve(Guid id)
        {
            var reserve = _reserves.FirstOrDefault(r => r.Id == id) ?? throw new EntityNotFoundException($"Reserve {id} not found.");
            if (reserve.Status == ReserveStatus.Closed) throw new ConstraintViolationException($"Reserve {reserve.Number} is closed already.");
            return reserve;
        }

        private Reserve Snapshot(Reserve reserve)
        {
            var copy = Copy(reserve);
            copy.ClientInfo = Copy(_clients.FirstOrDefault(c => c.Id == reserve.ClientId));
            copy.OrderInfo = reserve.OrderId is Guid id && _orders.TryGetValue(id, out var order) ? Copy(order) : null;
            return copy;
        }

        private Reserve NotifyReserve(Reserve reserve, EntityEventType type)
        {
            Reserve copy;
            IHostReserveListener[] listeners;
            lock (_sync)
            {
                copy = Snapshot(reserve);
                listeners = Listeners<IHostReserveListener>();
            }
            foreach (var listener in listeners) Raise(() => listener.ReserveChanged(copy, type));
            return copy;
        }

        /// <summary>Closes a banquet when its order is closed (paid), as the program does.</summary>
        private sealed class BanquetCloser : IHostListener
        {
            private readonly HostState _state;
            public BanquetCloser(HostState state) { _state = state; }
            public void OnScreenChanged(IScreen screen) { }
            public void OnOrderChanged(Order order, EntityEventType eventType)
            {
                if (order.Status != OrderStatus.Closed) return;
                Reserve banquet;
                lock (_state._sync) banquet = _state._reserves.FirstOrDefault(r => r.OrderId == order.Id && r.Status != ReserveStatus.Closed);
                if (banquet != null) _state.SetReserveStatus(banquet.Id, ReserveStatus.Closed);
            }
        }
    }

    public partial class PluginDomain : IHostReserveListener
    {
        void IHostReserveListener.ReserveChanged(Reserve reserve, EntityEventType eventType)
            => _reserveChanged.OnNext(new EntityChangedEventArgs<IReserve>(reserve, eventType));
    }
}
