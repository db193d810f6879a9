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
  order new                 make an order and open it on the edit screen
  order open <number>       open an order on the edit screen (order close-screen: leave it)
  order add <product> [n]   add n (default 1) of a product (by number) to the open order
  order amount <line> <n>   change the amount of line <line> of the open order
  order remove <line>       remove line <line> of the open order
  order print               print the open order's items (they then need a removal type to go)
  order close               close (pay) the open order
  order delete              delete the open order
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
                var cmd = w[0] == "order" && w.Length > 1 ? "order " + w[1] : w[0];
                switch (cmd)
                {
                    case "help": Console.WriteLine(Help); break;
                    case "plugins": foreach (var p in _host.Plugins) Console.WriteLine($"{p.Name}: {p.PluginClass}"); break;
                    case "menu": foreach (var p in State.Data.Products) Console.WriteLine($"{p.Number,5}  {p.Name,-24} {p.Price,10:0.00}"); break;
                    case "order new":
                        var id = State.Submit(Cashier, new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = Guid.NewGuid() } }).Orders.Keys.First();
                        State.ShowOrder(id);
                        Console.WriteLine($"order {State.TryGetOrder(id).Number} opened");
                        break;
                    case "order open":
                        State.ShowOrder(State.GetOrders().First(o => o.Number == int.Parse(w[2])).Id);
                        break;
                    case "order close-screen": State.ShowOrder(null); break;
                    case "order add":
                        var product = State.Data.Products.FirstOrDefault(p => p.Number == w[2]) ?? throw new ArgumentException($"no product {w[2]}");
                        Submit(new EditCommand { Kind = "AddProduct", OrderId = Current.Id, ItemId = Guid.NewGuid(), ProductId = product.Id, Amount = w.Length > 3 ? decimal.Parse(w[3]) : 1, Course = OrderItemCourse.Unspecified });
                        break;
                    case "order amount": Submit(new EditCommand { Kind = "Amount", OrderId = Current.Id, ItemId = Line(w[2]).Id, Amount = decimal.Parse(w[3]) }); break;
                    case "order remove":
                        var item = Line(w[2]);
                        Submit(item.PrintTime.HasValue
                            ? new EditCommand { Kind = "DeletePrinted", OrderId = Current.Id, Comment = "cashier", ItemIds = new List<Guid> { item.Id } }
                            : new EditCommand { Kind = "Delete", OrderId = Current.Id, ItemId = item.Id });
                        break;
                    case "order print": Submit(new EditCommand { Kind = "Print", OrderId = Current.Id }); break;
                    case "order close": Submit(new EditCommand { Kind = "Close", OrderId = Current.Id }); break;
                    case "order delete": Submit(new EditCommand { Kind = "DeleteOrder", OrderId = Current.Id }); State.ShowOrder(null); break;
                    case "order show": State.WaitIdle(TimeSpan.FromSeconds(60)); Print(Current); break;
                    case "orders": foreach (var o in State.GetOrders()) Console.WriteLine($"order {o.Number} {o.Status} {o.ResultSum:0.00}"); break;
                    case "answer": State.QueueAnswer(line.Substring(7)); break;
                    case "messages": foreach (var m in State.Messages) Console.WriteLine(m); break;
                    default: Console.WriteLine("unknown command; help lists them"); break;
                }
            }

            private static void Print(Order order)
            {
                Console.WriteLine($"order {order.Number} ({order.Status})");
                var n = 0;
                foreach (var i in order.ItemList.Where(i => !i.Deleted))
                    Console.WriteLine($"{++n,3}. {i.Product.Name,-24} {i.Amount,6:0.###} x {i.Price,9:0.00} = {i.ResultSum,10:0.00}{(i.PrintTime.HasValue ? "  printed" : "")}");
                Console.WriteLine($"     total {order.ResultSum,38:0.00}");
            }
        }
    }
}
