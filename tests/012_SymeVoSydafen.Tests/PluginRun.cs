using System;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.Sydafen.Tests
{
    /// <summary>Host state, the replacement service and the plugin started in its own domain, as FrontHost does.</summary>
    public sealed class PluginRun : IDisposable
    {
        public static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201"), Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203"),
            Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        public readonly RemoteServiceHost Host = new RemoteServiceHost(new SydafenService());
        public SydafenService Service => (SydafenService)Host.Service;
        public HostState State;
        public readonly Guid User;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "syd-" + Guid.NewGuid().ToString("N"));
        private readonly string _assembly, _paymentSystem, _button;
        private readonly Guid _bonusType;
        private PluginHost _plugins;

        /// <param name="button">the caption of the plugin's button on the order's edit screen</param>
        public PluginRun(string assembly, string paymentSystem, Guid bonusType, string button)
        {
            (_assembly, _paymentSystem, _bonusType, _button) = (assembly, paymentSystem, bonusType, button);
            NewState();
            User = State.Data.Users[0].Id;
        }

        private void NewState()
        {
            State = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
            State.Output = Environment.GetEnvironmentVariable("DEBUG_LOG") is string log ? TextWriter.Synchronized(new StreamWriter(new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true }) : TextWriter.Null;
            // the plugin's bonus type and the two external types of the service's online payments
            foreach (var (id, name, key) in new[] { (_bonusType, "Bonuses", _paymentSystem), (Guid.Parse("5e2d0000-0000-4000-8000-000000000633"), "Online prepayment", "Online payment"), (Guid.Parse("5e2d0000-0000-4000-8000-000000000634"), "Online bonuses", "Online payment") })
                if (State.Data.PaymentTypes.All(t => t.Id != id))
                    State.Data.PaymentTypes.Add(new PaymentType { Id = id, Name = name, Kind = Resto.Front.Api.Data.Payments.PaymentTypeKind.Card, PaymentSystemKey = key });
        }

        public void Start(string settingFrom = null, string settingTo = null, bool sessionOpen = true)
        {
            if (sessionOpen) State.OpenCafeSession(User);
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _assembly);
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            var text = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(plugin + ".config"), @"http://127\.0\.0\.1:\d+/", Host.BaseUrl);
            File.WriteAllText(config, settingFrom == null ? text : text.Replace(settingFrom, settingTo));
            _plugins = new PluginHost(State, _dir);
            _plugins.Load(plugin, config);
            Idle();
            Assert.True(Started || settingFrom != null);
        }

        /// <summary>The plugin stopped and started again on its data directory; with a new host: the front restarted without its orders.</summary>
        public void Restart(bool newHost)
        {
            _plugins.Dispose();
            if (newHost) NewState();
            Start(sessionOpen: newHost);
        }

        public bool Started => State.Messages.Any(m => m.Contains("плагин успешно запущен"));

        public void Idle() => Assert.True(State.WaitIdle(TimeSpan.FromSeconds(60)));

        public void Submit(params EditCommand[] commands)
        {
            State.Submit(User, commands.ToList());
            Idle();
        }

        public Guid NewOrder(Guid product, decimal amount = 1)
        {
            var id = Guid.NewGuid();
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = id });
            Submit(new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = product, Amount = amount });
            State.ShowOrder(id);
            Idle();
            return id;
        }

        /// <summary>Presses the plugin's button on the open order's edit screen, with the popups' answers queued.</summary>
        public void Press(string caption, params string[] answers)
        {
            foreach (var a in answers) State.QueueAnswer(a);
            State.PressButton(State.GetButtons().Single(b => b.Caption == caption).Id);
            Idle();
        }

        /// <summary>A new order of burgers, its guest checked in with the plugin's button ("phone:..." or "barcode:...").</summary>
        public Guid CheckedIn(string answer, decimal burgers = 1)
        {
            var order = NewOrder(Burger, burgers);
            Press(_button, "0", answer);
            return order;
        }

        public Order Order(Guid id) => State.TryGetOrder(id);

        /// <summary>Card 1001's bonuses spent elsewhere before the next close: the service refuses the report, and staff are told.</summary>
        public void RefusedPaymentReportIsShown()
        {
            var refused = CheckedIn("barcode:1001", 2);
            State.BillOrder(User, refused);
            State.AddPayment(User, refused, _bonusType, 100);
            Idle();
            State.AddPayment(User, refused, Cash, 600);
            Service.ByNumber("1001").Bonuses = 0;
            State.PayOrder(User, refused, false);
            Until(() => State.Messages.Any(m => m.StartsWith("error:") && m.Contains("1001")));
        }

        /// <summary>The order as the service stored it.</summary>
        public JObject Stored(Guid id) => Service.Orders[SydafenService.Token].FirstOrDefault(o => (string)o["id"] == id.ToString());

        /// <summary>A delivery ordered online, to be paid on delivery.</summary>
        public JObject WebDelivery(string name = "Ivan") => Service.AddNewOrder(JObject.FromObject(new
        {
            customer = new { id = 11, name, phone = "79990000001" }, address = new { address = "ул. Тверская, 7", house = "7", flat = "12" },
            items = new[] { new { productId = Burger.ToString(), amount = 2, price = 350 } }, paymentType = "AFTER_PAY", payStatus = "NOT_PAID", status = "CREATED", resultSum = 700
        }));

        /// <summary>Waits until the condition holds (the plugin works on timers and its own threads).</summary>
        public static void Until(Func<bool> condition, int seconds = 40)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            _plugins?.Dispose();
            Host.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
