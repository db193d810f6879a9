/*
 * Runs the cells plugin in its own domain, configured through a JSON file under the host
 * directory. The test's domain is attached as the kiosk plugin and calls the plugin's
 * "additionalPrintInformation" operation through BrirariaSender. Orders are created with an origin
 * name, and only orders from the configured kiosk origin get a storage cell. Cells are assigned
 * lowest-free-first, kept per order, written into the order's external data when it is paid, and
 * released by deletion or a cafe session change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Resto.Front.Api.Host;
using Xunit;

namespace FenvoDex.OrdersStorageCells.Tests
{
    /// <summary>
    /// The plugin runs in its own domain, started as FrontHost does; the test's domain plays the kiosk
    /// plugin, calling the plugin's external operation through 010's BrirariaSender.
    /// </summary>
    public sealed class OrdersStorageCellsTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        private const string Name = "FenvoDex.OrdersStorageCells";
        /// <summary>
        /// Cabinet 3, cells 1 to 3, kiosk origin "Kiosk", external data key "cells". Tests change
        /// it with Replace on the exact JSON text.
        /// </summary>
        private const string Config = "{\"CabinetNumber\":3,\"CellsStartIndex\":1,\"CellsEndIndex\":3,\"OrderCookingTime\":5,\"OrderPickingTime\":5,\"KioskOrdersOriginName\":\"Kiosk\",\"ExternalDataKey\":\"cells\"}";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cells-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        /// <summary>
        /// The path the plugin reads its settings from, under the host directory.
        /// </summary>
        private string ConfigFile => Path.Combine(_dir, "config", Name, Name + ".config.json");
        private Guid Cashier => _state.Data.Users[0].Id;

        public OrdersStorageCellsTests()
        {
            _state.Output = TextWriter.Null;
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Start(string config = Config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            // A null config leaves no file, so the plugin has to create one with defaults.
            if (config != null) File.WriteAllText(ConfigFile, config);
            _host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name + ".dll"));
            // Registers the test's domain as the kiosk plugin, so external operation calls from
            // this domain reach the cells plugin.
            new PluginDomain().Attach(_state, "kiosk", Path.Combine(_dir, "kiosk"), Path.Combine(_dir, "kiosk"));
        }

        /// <summary>
        /// items: false creates an empty order. The origin name decides whether the plugin treats
        /// the order as a kiosk order.
        /// </summary>
        private Guid Order(string origin = "Kiosk", bool items = true)
        {
            var id = Guid.NewGuid();
            var commands = new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = id } };
            if (items) commands.Add(new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 1 });
            commands.Add(new EditCommand { Kind = "OriginName", OrderId = id, Name = origin });
            _state.Submit(Cashier, commands);
            return id;
        }

        /// <summary>What the kiosk plugin prints for the order: the answers of every plugin offering the operation.</summary>
        private static string Print(Guid orderId)
        {
            // Each answer becomes "DataType:Data", joined with "|". With one plugin offering the
            // operation, the result is a single entry.
            using (var sender = new BrirariaSender())
                return string.Join("|", sender.CallExternalOperationList<Guid, AdditionalPrintInfoResponse>(orderId, "additionalPrintInformation")
                    .Select(r => $"{r.DataType}:{r.Data}"));
        }

        private void Pay(Guid orderId)
        {
            // Pays exactly the order's ResultSum in cash, then closes it.
            _state.AddPayment(Cashier, orderId, Cash, _state.TryGetOrder(orderId).ResultSum);
            _state.PayOrder(Cashier, orderId, false);
        }

        private static bool Eventually(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart (about 10 s), for the file watcher to react.
            for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void PrintInformation_GivesEachKioskOrderTheLowestFreeCell_AndKeepsIt()
        {
            Start();
            var first = Order();
            Assert.Equal("Text:Ячейка № 1, шкаф № 3", Print(first));
            Assert.Equal("Text:Ячейка № 2, шкаф № 3", Print(Order()));
            // Asking again for the first order returns cell 1 again, so an order keeps its cell
            // rather than taking a new one.
            Assert.Equal("Text:Ячейка № 1, шкаф № 3", Print(first));
        }

        [Fact]
        public void Cells_DeletedOrdersAreFreedFirst_AndWhenAllAreTakenTheOrderQueuesBehindTheEarliestFreed()
        {
            // With two cells, the first order gets cell 1 and the second gets cell 2. Deleting the
            // second frees cell 2, so the third order gets it. The fourth finds no free cell and
            // is placed behind the earliest freed cell, which is cell 1.
            Start(Config.Replace("\"CellsEndIndex\":3", "\"CellsEndIndex\":2"));
            Print(Order());
            var second = Order();
            Print(second);
            _state.DeleteOrder(Cashier, second);
            Assert.Equal("Text:Ячейка № 2, шкаф № 3", Print(Order()));
            Assert.Equal("Text:Ячейка № 1, шкаф № 3", Print(Order()));
        }

        [Fact]
        public void PrintInformation_RefusesOrdersNotFromTheKiosk_EmptyOrUnknown()
        {
            Start();
            // Four refusals, each with code 2041: a cashier-origin order, a kiosk order without
            // items, an unknown id and the empty id.
            foreach (var id in new[] { Order("Cashier"), Order(items: false), Guid.NewGuid(), Guid.Empty })
                Assert.Equal((short)2041, Assert.Throws<ExternalOperationException>(() => Print(id)).Code);
        }

        [Fact]
        public void Cheque_WritesTheCellOntoTheKioskOrderBeforePrinting()
        {
            Start();
            var kiosk = Order();
            var other = Order("Cashier");
            Pay(kiosk);
            Pay(other);
            // After payment the kiosk order carries its cell as JSON under the configured key. The
            // cashier order gets nothing.
            Assert.Equal("{\"cells\":[{\"num\":1,\"cabinet_num\":3}]}", _state.TryGetOrder(kiosk).TryGetExternalData("cells"));
            Assert.Null(_state.TryGetOrder(other).TryGetExternalData("cells"));
            Assert.Equal("Text:Ячейка № 1, шкаф № 3", Print(kiosk));
        }

        [Fact]
        public void Cheque_IsStoppedWhenTheCellCannotBeWritten()
        {
            Start();
            var id = Order();
            // Puts text under the cell key that is not JSON. The plugin then cannot write the
            // cell, the cheque is cancelled, and the order stays unclosed.
            _state.Submit(Cashier, new List<EditCommand> { new EditCommand { Kind = "AddExternalData", OrderId = id, Key = "cells", Value = "not json", Flag = true } });
            Assert.ThrowsAny<OperationCanceledException>(() => Pay(id));
            Assert.NotEqual(Resto.Front.Api.Data.Orders.OrderStatus.Closed, _state.TryGetOrder(id).Status);
        }

        [Fact]
        public void CafeSessionChange_FreesAllCells()
        {
            Start();
            _state.OpenCafeSession(Cashier);
            Print(Order());
            Assert.Equal("Text:Ячейка № 2, шкаф № 3", Print(Order()));
            // Closing and reopening the session frees both taken cells, so the next order starts
            // again at cell 1.
            _state.CloseCafeSession(Cashier);
            _state.OpenCafeSession(Cashier);
            Assert.Equal("Text:Ячейка № 1, шкаф № 3", Print(Order()));
        }

        [Fact]
        public void Config_CreatedWithDefaults_ThenReloadedAndCorrectedWhenTheFileChanges()
        {
            // With no file, the defaults are saved with origin "FenvoDex" and fail the cabinet
            // check, which is logged. Printing still works and shows cabinet 1.
            Start(null);
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Номер шкафа должен быть больше нуля."));
            Assert.Contains("\"KioskOrdersOriginName\": \"FenvoDex\"", File.ReadAllText(ConfigFile));
            Assert.Equal("Text:Ячейка № 1, шкаф № 1", Print(Order("FenvoDex")));

            Thread.Sleep(1500);
            // Setting the start index to 5, above the end index of 3, fails validation. The plugin
            // rewrites the file with end index 1, and the next order gets cell 1 in cabinet 3.
            File.WriteAllText(ConfigFile, Config.Replace("\"CellsStartIndex\":1", "\"CellsStartIndex\":5"));
            Assert.True(Eventually(() => _state.Messages.Any(m => m.StartsWith("error: Номер последней ячейки не может быть меньше номера первой."))));
            Assert.True(Eventually(() => File.ReadAllText(ConfigFile).Contains("\"CellsEndIndex\": 1")));
            Assert.Equal("Text:Ячейка № 1, шкаф № 3", Print(Order()));
        }
    }
}
