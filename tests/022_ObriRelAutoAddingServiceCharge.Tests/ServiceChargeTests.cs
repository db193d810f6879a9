/*
 * Drives the service charge plugin through a HostState and a PluginHost. Each test calls Start,
 * which writes a config with the chosen mode and percent, loads the plugin and creates an order.
 * The test then submits edit commands and reads back the fee lines the plugin keeps on that order.
 * Submit blocks until the host is idle, so every assertion sees the plugin's reaction to the
 * command before it. Each test instance gets its own temp directory, which is removed on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontHost;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.AutoAddingServiceCharge.Tests
{
    /// <summary>The plugin runs in its own domain, started by the front program stand-in as FrontHost does.</summary>
    public sealed class ServiceChargeTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        /// <summary>
        /// Fee lines are recognised only by this product id. Fees appear once a Trigger item is on
        /// the order and go away when it is removed.
        /// </summary>
        private static readonly Guid Fee = Guid.Parse("5e2d0000-0000-4000-8000-000000000901");
        private static readonly Guid Trigger = Guid.Parse("5e2d0000-0000-4000-8000-000000000902");

        /// <summary>
        /// A fresh directory per test instance keeps the written plugin.config separate between
        /// tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        private Guid _orderId;

        public ServiceChargeTests()
        {
            // Console output is discarded, but _state.Messages still collects the host's messages;
            // the out-of-range test reads them.
            _state.Output = TextWriter.Null;
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            // The host is disposed before its directory is deleted.
            _host.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Both Replace calls match literal text of the plugin's shipped config. If that text
        /// differs, they replace nothing and the plugin runs with the shipped values.
        /// </summary>
        private void Start(string mode = "PerOrder", string percent = "10")
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.AutoAddingServiceCharge.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(config, File.ReadAllText(plugin + ".config")
                .Replace("<value>PerOrder</value>", $"<value>{mode}</value>")
                .Replace("ServiceChargePercent\" serializeAs=\"String\"><value>10<", $"ServiceChargePercent\" serializeAs=\"String\"><value>{percent}<"));
            _host.Load(plugin, config);
            _orderId = Guid.NewGuid();
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = _orderId });
        }

        private void Submit(params EditCommand[] commands)
        {
            // Commands are submitted as the first user of the host data. If WaitIdle does not
            // return true within 30 seconds, the test fails instead of asserting on a
            // half-processed order.
            _state.Submit(_state.Data.Users[0].Id, commands.ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private Guid Add(Guid product, decimal amount = 1)
        {
            var id = Guid.NewGuid();
            Submit(new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = id, ProductId = product, Amount = amount });
            return id;
        }

        private void Remove(Guid item) => Submit(new EditCommand { Kind = "Delete", OrderId = _orderId, ItemId = item });

        /// <summary>
        /// Costs are sorted, so comparisons do not depend on the order in which the plugin adds
        /// lines. With deleted: true, the method returns the lines flagged deleted instead of the
        /// live ones.
        /// </summary>
        private List<decimal> Fees(bool deleted = false) => _state.TryGetOrder(_orderId).ItemList
            .Where(i => i.Product.Id == Fee && i.Deleted == deleted).Select(i => i.Cost).OrderBy(c => c).ToList();

        [Fact]
        public void PerOrder_TriggerDishBringsOneFeeLineAtThePercentOfTheOtherItems_AndTakesItAway()
        {
            Start();
            Add(Burger, 2);
            Assert.Empty(Fees());
            var trigger = Add(Trigger);
            // At the default 10%, 70.00 is 10% of the two Burgers (700), so the Trigger line is
            // not in the base. Adding Cola raises the fee to 82.05, meaning Cola adds 120.50 to
            // the base.
            Assert.Equal(new[] { 70.00m }, Fees());
            Add(Cola);
            Assert.Equal(new[] { 82.05m }, Fees());
            Remove(trigger);
            Assert.Empty(Fees());
        }

        [Fact]
        public void PerItem_FeeLinePerChargeableItem_KeptInStepAsItemsChange()
        {
            Start("PerItem");
            Add(Trigger);
            var burger = Add(Burger);
            Add(Cola);
            // In PerItem mode each chargeable item gets its own line: 35.00 for Burger and 12.05
            // for Cola, each 10% of that item. The Trigger gets no line, and removing Burger
            // removes only its line.
            Assert.Equal(new[] { 12.05m, 35.00m }, Fees());
            Remove(burger);
            Assert.Equal(new[] { 12.05m }, Fees());
            // The Trigger's item id is looked up on the order because Add's return value was not
            // kept.
            Remove(_state.TryGetOrder(_orderId).ItemList.First(i => i.Product.Id == Trigger).Id);
            Assert.Empty(Fees());
        }

        [Fact]
        public void PrintedFeeLine_IsDeletedWithARemovalTypeWithoutWriteoff()
        {
            Start();
            Add(Burger);
            var trigger = Add(Trigger);
            Submit(new EditCommand { Kind = "Print", OrderId = _orderId });
            // After printing, the Trigger is removed with DeletePrinted. The fee line does not
            // leave the item list but is flagged deleted, still costing 35.00, which is 10% of one
            // Burger.
            Submit(new EditCommand { Kind = "DeletePrinted", OrderId = _orderId, ItemIds = new List<Guid> { trigger } });
            Assert.Empty(Fees());
            Assert.Equal(new[] { 35.00m }, Fees(deleted: true));
        }

        [Fact]
        public void PercentOutOfRange_ShowsAnErrorAndAsksTheHostToShutThePluginDown()
        {
            // A percent of 0 is rejected at load. The plugin reports an error and asks the host to
            // shut it down, after which adding a Trigger yields no fee line.
            Start(percent: "0");
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Процент сервисного сбора"));
            Assert.Contains(_state.Messages, m => m.StartsWith("host: the plugin asked to be shut down"));
            Add(Burger);
            Add(Trigger);
            Assert.Empty(Fees());
        }
    }
}
