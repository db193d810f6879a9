// Stand-in host (see README, stubs): the fiscal cheque of an order. PrintFiscalCheque is what the program
// does when it prints a sale (or refund) cheque: each plugin's cheque task processors get
// BeforeDoCheckAction with the cheque task (a processor may refuse by throwing), the cheque is printed
// (to the host's messages) with the sale lines a processor returned in place of the order's (Sales),
// and after it what the processors asked to print (AfterCheque), then AfterDoCheckAction.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    /// <summary>Cheque task processors of a plugin, called in its domain; answers the documents to print after the cheque, and (sales) the sale lines they returned.</summary>
    public interface IHostChequeListener
    {
        List<string> BeforeDoCheck(Order order, bool isRefund, out List<string> sales);
        void AfterDoCheck(Order order, bool isRefund);
    }

    public partial class HostState
    {
        public void PrintFiscalCheque(Guid orderId, bool isRefund)
        {
            var order = RequireOrder(orderId);
            var listeners = Listeners<IHostChequeListener>();
            var after = new List<string>(); var sales = new List<string>();
            foreach (var l in listeners) { after.AddRange(l.BeforeDoCheck(order, isRefund, out var s)); sales.AddRange(s); }
            AddMessage("print", $"{(isRefund ? "refund" : "sale")} cheque of order {order.Number}: {order.ResultSum:0.00}", "front");
            foreach (var line in sales) AddMessage("print", line, "front");
            foreach (var markup in after) AddMessage("print", markup, "front");
            foreach (var listener in listeners) listener.AfterDoCheck(order, isRefund);
        }
    }

    internal class CashRegisterInfo : ICashRegisterInfo { }

    public partial class PluginDomain : IHostChequeListener
    {
        private static ChequeTask TaskOf(Order order, bool isRefund) => new ChequeTask
        {
            OrderId = order.Id, IsRefund = isRefund,
            Sales = order.ItemList.Where(i => !i.Deleted).Select(i => new ChequeSale { Name = i.Product.Name, Code = i.ProductInfo.Number, Price = i.Price, Amount = i.Amount, Sum = i.ResultSum, ProductId = i.Product.Id, CommodityMark = i.MarkingCode }).ToList()
        };

        private IChequeTaskProcessor[] ChequeTaskProcessors()
        {
            var list = ((OperationService)PluginContext.Operations).ChequeTaskProcessors;
            lock (list) return list.ToArray();
        }

        List<string> IHostChequeListener.BeforeDoCheck(Order order, bool isRefund, out List<string> sales)
        {
            var results = ChequeTaskProcessors()
                .Select(p => p.BeforeDoCheckAction(TaskOf(order, isRefund), new CashRegisterInfo(), new CashRegisterChequeExtensions(), ViewManager)).ToList();
            sales = results.Where(r => r?.Sales != null).SelectMany(r => r.Sales)
                .Select(s => $"{s.Name} {s.Amount:0.###} x {s.Price:0.00} = {s.Sum:0.00}; gtin {s.GtinCode}; mark {s.Ffd12?.MarkingCode}").ToList();
            return results.Where(r => r?.AfterCheque != null).SelectMany(r => r.AfterCheque).Select(d => d?.Markup?.ToString() ?? "").ToList();
        }

        void IHostChequeListener.AfterDoCheck(Order order, bool isRefund)
        {
            foreach (var p in ChequeTaskProcessors()) p.AfterDoCheckAction(TaskOf(order, isRefund), new PostResult(), new CashRegisterInfo(), ViewManager);
        }
    }
}
