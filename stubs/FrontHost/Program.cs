// Stand-in for the front program (see README): a console that loads plugins and does, by typed
// commands, what a cashier or the program does. `help` lists the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public static class Program
    {
        private const string Help = @"commands:
  help                      this list
  plugins                   loaded plugins
  menu                      products (number, name, price)
  order new [origin] [key=value]...  make an order (origin, external data) and open it on the edit screen
  order type <name>         set the open order's type
  order open <number>       open an order on the edit screen (order close-screen: leave it)
  order add <product> [n]   add n (default 1) of a product (by number) to the open order
  order amount <line> <n>   change the amount of line <line> of the open order
  order remove <line>       remove line <line> of the open order
  order scan <barcode>      scan a barcode on the order edit screen
  stoplist <product> <n|none>  the product's remaining amount (none: off the stop list)
  login <pin>               the cashier who works the till from now on
  order card <track>        swipe a card (a guest's bracelet) on the open order
  order origin <name>       set the open order's origin (as the kiosk does)
  order guest remove        remove the open order's guest (client) by hand
  order print               service cheque: print the open order's items to the kitchen (they then need a removal type to go)
  kitchen <status> [line | order <number>]   the kitchen sets the status of the open order's items
                            (or of one line, or of another order's items)
  order close               close the open order without payments
  order delete              delete the open order (paid prepays go back)
  order storno <number>     storno a closed order (its payments go back)
  bill | unbill             print the open order's bill | cancel it
  types                     payment types
  payscreen                 go to the payment screen of the open order
  pay <type> [sum] [silent] add a payment of a type (number or name; sum: the rest); when the
                            payments cover the order, pay and close it (silent: as a plugin pays)
  payment delete <n>        delete payment n of the open order
  buttons | press <n>       buttons the plugins added | press one
  call <module> <service> <operation> [text]   call an external operation (text as UTF-8 data)
  session open|close        open or close the cafe session
  delivery new <phone>|<status>  the open order becomes a delivery for a guest | its status (new, onway, delivered, closed...)
  reserve new <phone> [name]|start|close|cancel [reason]  a reserve (with an open order: a banquet, closed when paid) | change it
  order show | orders       show the open order | list orders
  answer <text>             queue the answer to the next popup
  messages                  messages shown to the cashier so far
  quit";

        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--boot") return 0;
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var data = Path.Combine(baseDir, "HostData.json");
            var paths = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") data = args[++i];
                else paths.Add(args[i]);
            }
            if (paths.Count == 0) { Console.WriteLine("usage: FrontHost [--data HostData.json] <plugin.dll>..."); return 2; }

            var state = HostState.Load(data);
            // The front program's own loyalty link: closed orders of guests are reported to FRONT_LOYALTY_URL.
            if (LoyaltyLink.FromEnvironment() is LoyaltyLink link) state.AddListener(link);
            using (var host = new PluginHost(state, Path.Combine(Directory.GetCurrentDirectory(), "fronthost")))
            {
                foreach (var path in paths)
                {
                    try { Console.WriteLine($"started {host.Load(path).PluginClass}"); }
                    catch (Exception e) { Console.WriteLine($"failed to start {path}: {e.GetBaseException().Message}"); }
                }
                state.WaitIdle(TimeSpan.FromSeconds(30));
                var console = new HostConsole(host);
                Console.Write("> ");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == "quit") break;
                    if (line.Length > 0)
                    {
                        try { console.Run(line); }
                        catch (Exception e) { Console.WriteLine("error: " + e.GetBaseException().Message); }
                        state.WaitIdle(TimeSpan.FromSeconds(60));
                    }
                    Console.Write("> ");
                }
            }
            return 0;
        }

        public class HostConsole
        {
            private readonly PluginHost _host;
            private HostState State => _host.State;
            private Guid Cashier => State.Data.Users[0].Id;

            public HostConsole(PluginHost host) { _host = host; }

            private Order Current => State.CurrentOrderId is Guid id ? State.TryGetOrder(id) : throw new InvalidOperationException("no order is open: order new | order open <number>");

            private void Submit(params EditCommand[] commands) => State.Submit(Cashier, commands.ToList());
            private Guid OrderId(string number) => State.GetOrders().First(o => o.Number == int.Parse(number)).Id;
            private Product ProductOf(string number) => State.Data.Products.FirstOrDefault(p => p.Number == number) ?? throw new ArgumentException($"no product {number}");

            private OrderProductItem Line(string number)
            {
                var items = Current.ItemList.Where(i => !i.Deleted).ToList();
                var n = int.Parse(number);
                if (n < 1 || n > items.Count) throw new ArgumentException($"no line {n}");
                return items[n - 1];
            }

            public void Run(string line)
            {
                var w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var cmd = (w[0] == "order" || w[0] == "payment" || w[0] == "session") && w.Length > 1 ? w[0] + " " + w[1] : w[0];
                switch (cmd)
                {
                    case "help": Console.WriteLine(Help); break;
                    case "plugins": foreach (var p in _host.Plugins) Console.WriteLine($"{p.Name}: {p.PluginClass}"); break;
                    case "menu": foreach (var p in State.Data.Products) Console.WriteLine($"{p.Number,5}  {p.Name,-24} {p.Price,10:0.00}"); break;
                    case "order new":
                        var create = new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = Guid.NewGuid() } };
                        if (w.Length > 2) create.Add(new EditCommand { Kind = "OriginName", OrderId = create[0].ItemId, Name = w[2] });
                        foreach (var kv in w.Skip(3).Select(x => x.Split(new[] { '=' }, 2))) create.Add(new EditCommand { Kind = "AddExternalData", OrderId = create[0].ItemId, Key = kv[0], Value = kv[1] });
                        var id = State.Submit(Cashier, create).Orders.Keys.First();
                        State.ShowOrder(id);
                        Console.WriteLine($"order {State.TryGetOrder(id).Number} opened: {id}");
                        break;
                    case "order open":
                        State.ShowOrder(OrderId(w[2]));
                        break;
                    case "order close-screen": State.ShowOrder(null); break;
                    case "order scan": Console.WriteLine(State.ScanBarcode(w[2]) ? "barcode handled" : "no plugin handled the barcode"); break;
                    case "login": State.LogIn(w[1]); break;
                    case "stoplist":
                        State.SetRemainingAmount(ProductOf(w[1]).Id, w[2] == "none" ? (decimal?)null : decimal.Parse(w[2]));
                        break;
                    case "order card": Console.WriteLine(State.SwipeCard(line.Substring(11)) ? "card handled" : "no plugin handled the card"); break;
                    case "order type": Submit(new EditCommand { Kind = "SetOrderType", OrderId = Current.Id, RefId = State.Data.OrderTypes.First(t => t.Name == line.Substring(11)).Id }); break;
                    case "order origin": Submit(new EditCommand { Kind = "OriginName", OrderId = Current.Id, Name = w[2] }); break;
                    case "order guest": Submit(new EditCommand { Kind = "RemoveClient", OrderId = Current.Id, RefId = Current.ClientList.First().Id }); break;
                    case "order add":
                        var product = ProductOf(w[2]); // before Current: an unknown product is told first, as before
                        Submit(new EditCommand { Kind = "AddProduct", OrderId = Current.Id, ItemId = Guid.NewGuid(), ProductId = product.Id, Amount = w.Length > 3 ? decimal.Parse(w[3]) : 1, Course = OrderItemCourse.Unspecified });
                        break;
                    case "order amount": Submit(new EditCommand { Kind = "Amount", OrderId = Current.Id, ItemId = Line(w[2]).Id, Amount = decimal.Parse(w[3]) }); break;
                    case "order remove":
                        var item = Line(w[2]);
                        Submit(item.PrintTime.HasValue
                            ? new EditCommand { Kind = "DeletePrinted", OrderId = Current.Id, Comment = "cashier", ItemIds = new List<Guid> { item.Id } }
                            : new EditCommand { Kind = "Delete", OrderId = Current.Id, ItemId = item.Id });
                        break;
                    case "order print": State.PrintServiceCheque(Cashier, Current.Id); break;
                    case "kitchen":
                        var status = (Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus)Enum.Parse(typeof(Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus), w[1], true);
                        if (w.Length > 3 && w[2] == "order") State.SetKitchenStatus(OrderId(w[3]), null, status);
                        else State.SetKitchenStatus(Current.Id, w.Length > 2 ? new[] { Line(w[2]).Id } : null, status);
                        break;
                    case "order close": Submit(new EditCommand { Kind = "Close", OrderId = Current.Id }); break;
                    case "order delete": State.DeleteOrder(Cashier, Current.Id); State.ShowOrder(null); break;
                    case "order storno": State.StornoOrder(Cashier, OrderId(w[2])); break;
                    case "bill": State.BillOrder(Cashier, Current.Id); break;
                    case "unbill": State.CancelBill(Cashier, Current.Id); break;
                    case "types":
                        var n = 0;
                        foreach (var t in State.Data.PaymentTypes) Console.WriteLine($"{++n,3}. {t.Name,-12} {t.Kind,-6} {t.PaymentSystemKey}");
                        break;
                    case "payscreen": State.ShowPaymentScreen(Current.Id); break;
                    case "pay":
                        var silent = w.Last() == "silent";
                        if (silent) w = w.Take(w.Length - 1).ToArray();
                        var type = int.TryParse(w[1], out var k) ? State.Data.PaymentTypes[k - 1] : State.Data.PaymentTypes.First(t => t.Name.Equals(w[1], StringComparison.OrdinalIgnoreCase));
                        var order = Current;
                        if (State.PaymentScreenOrderId != order.Id) State.ShowPaymentScreen(order.Id);
                        State.AddPayment(Cashier, order.Id, type.Id, w.Length > 2 ? decimal.Parse(w[2]) : order.ResultSum - order.PaidSum);
                        if (Current.PaidSum >= order.ResultSum) { State.PayOrder(Cashier, order.Id, silent); Console.WriteLine($"order {order.Number} paid and closed"); }
                        break;
                    case "payment delete": State.DeletePayment(Cashier, Current.Id, Current.PaymentList[int.Parse(w[2]) - 1].Id); break;
                    case "buttons":
                        var b = 0;
                        foreach (var button in State.GetButtons()) Console.WriteLine($"{++b,3}. [{button.Place}] {button.Caption} ({button.Plugin}){(button.IsEnabled ? "" : " disabled")}");
                        break;
                    case "press": State.PressButton(State.GetButtons()[int.Parse(w[1]) - 1].Id); break;
                    case "call":
                        var answer = State.CallExternalOperation(int.Parse(w[1]), w[2], w[3], System.Text.Encoding.UTF8.GetBytes(w.Length > 4 ? string.Join(" ", w.Skip(4)) : ""), "FrontHost");
                        Console.WriteLine(answer == null ? "(no answer)" : System.Text.Encoding.UTF8.GetString(answer));
                        break;
                    case "session open": State.OpenCafeSession(Cashier); break;
                    case "session close": State.CloseCafeSession(Cashier); break;
                    case "delivery": Console.WriteLine(w[1] == "new" && w.Length > 2 ? State.MakeDelivery(Cashier, Current.Id, w[2]) : State.SetDeliveryStatus(Current.Id, w[1])); break;
                    case "reserve": Console.WriteLine(w[1] == "new" ? State.CreateReserve(State.CurrentOrderId, w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null) : State.ChangeReserve(State.CurrentOrderId, w[1], w.Length > 2 ? string.Join(" ", w.Skip(2)) : null)); break;
                    case "order show": State.WaitIdle(TimeSpan.FromSeconds(60)); Print(Current); break;
                    case "orders": foreach (var o in State.GetOrders()) Console.WriteLine($"order {o.Number} {o.Status} {o.ResultSum:0.00}"); break;
                    case "answer": State.QueueAnswer(line.Substring(7)); break;
                    case "messages": foreach (var m in State.Messages) Console.WriteLine(m); break;
                    default: Console.WriteLine("unknown command; help lists them"); break;
                }
            }

            private static void Print(Order order)
            {
                Console.WriteLine($"order {order.Number} ({order.Status}) {order.Id}");
            Console.WriteLine($"     type {order.OrderTypeInfo?.Name ?? "(default)"}; " + string.Join("; ", order.ExternalDataList.Select(e => e.Key + "=" + e.Value)));
                var n = 0;
                foreach (var i in order.ItemList.Where(i => !i.Deleted))
                    Console.WriteLine($"{++n,3}. {i.Product.Name,-24} {i.Amount,6:0.###} x {i.Price,9:0.00} = {i.ResultSum,10:0.00}{(i.PrintTime.HasValue ? "  printed" : "")}");
                Console.WriteLine($"     total {order.ResultSum,38:0.00}");
                var p = 0;
                foreach (var pay in order.PaymentList)
                    Console.WriteLine($"{++p,3}. {pay.TypeInfo.Name,-24} {pay.Sum,21:0.00}  {pay.Status}{(pay.IsExternal ? " external" : "")}");
            }
        }
    }
}
