/*
 * Checks marking in the kiosk plugin against a host in which marking plugins run next to it, all
 * set up by MarkingFixture. Some tests call the kiosk's JSON-RPC methods getDish, CheckMark and
 * PayOrder and check the status, result or error code. Others go through the host: Kitchen
 * creates, pays and prints an order, then sets a kitchen status and reads the notes the cook's
 * domain collected. Every test shares one fixture, so a test that changes Cola's marking GTIN puts
 * it back in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskTests;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>Issue 6b: marking in the kiosk plugin through the marking plugins 028 and 033 in its host.</summary>
    public sealed class KioskMarkingTests : IClassFixture<MarkingFixture>
    {
        private const string ColaMark = "0104601234567893215abcdef\u001d93dGVz";
        private const string WaterMark = "0104601234000204215Xyz\u001d93TmV3";
        private readonly MarkingFixture _f;
        public KioskMarkingTests(MarkingFixture fixture) => _f = fixture;

        /// <summary>An order of the products, paid in cash, sent to the kitchen and moved there to the status; returns the cook's notes.</summary>
        private (Order order, List<string> notes) Kitchen(KitchenOrderItemProcessingStatus status, string marks, params int[] products)
        {
            // Each product becomes its own AddProduct of amount 1 in a new order, submitted by the
            // first user.
            var id = Guid.NewGuid();
            var user = _f.State.Data.Users[0].Id;
            _f.State.Submit(user, new[] { new EditCommand { Kind = "CreateOrder", ItemId = id } }
                .Concat(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = Guid.Parse(Id(p)), Amount = 1 })).ToList());
            // Pays exactly the order's ResultSum with the first payment type.
            _f.State.AddPayment(user, id, _f.State.Data.PaymentTypes[0].Id, _f.State.TryGetOrder(id).ResultSum);
            _f.State.PrintServiceCheque(user, id);
            Assert.True(_f.State.WaitIdle(TimeSpan.FromSeconds(30)));
            // The cook's "marks" are set and "shown" is reset to an empty list before the status
            // change; that list is returned afterwards.
            _f.Cook.Domain.SetData("marks", marks);
            _f.Cook.Domain.SetData("shown", new List<string>());
            _f.State.SetKitchenStatus(id, null, status);
            Assert.True(_f.State.WaitIdle(TimeSpan.FromSeconds(60)));
            return (_f.State.TryGetOrder(id), (List<string>)_f.Cook.Domain.GetData("shown"));
        }

        [Fact]
        public void GetDish_DataMatrix_IsAcceptedOrRefusedAsTheMarkingDataSays()
        {
            // A DataMatrix with Cola's GTIN resolves to Cola, keeps the scanned mark and has an
            // amount of 1.
            var dish = _f.Kiosk.Result("getDish", ColaMark);
            Assert.Equal((Id(203), ColaMark, 1m), ((string)dish["dish"]["id"], (string)dish["dataMatrix"], (decimal)dish["amount"]));
            Assert.Equal((0, 1.0), ((int)dish["fiscalData"]["2108"], (double)dish["fiscalData"]["1023"])); // unit: piece, as 028 sent it

            _f.SetColaGtin("04601234000777"); // the marking service now knows Cola by another GTIN
            // Restored in finally, so later tests in the shared fixture see Cola's original GTIN
            // even if an assertion fails.
            try
            {
                // Checks that the new GTIN is in place before expecting the old mark to be
                // refused.
                Assert.True(_f.HasGtin(Id(203), "04601234000777"));
                Assert.Equal(2, ErrorCode(_f.Kiosk.Call("getDish", ColaMark))); // NotValidatedByMdLp
                Assert.Equal(Id(203), (string)_f.Kiosk.Result("getDish", "0104601234000777215new")["dish"]["id"]); // a GTIN only the marking data knows
            }
            finally
            {
                _f.SetColaGtin(MarkingFixture.ColaGtin);
                Assert.True(_f.HasGtin(Id(203), MarkingFixture.ColaGtin));
            }
            // After the restore, the original mark is accepted again.
            Assert.Equal(ColaMark, (string)_f.Kiosk.Result("getDish", ColaMark)["dataMatrix"]);
        }

        [Fact]
        public void CheckMark_OfTheCook_IsCheckedAgainstTheMarkingData()
        {
            // The cook gives a mark with Cola's GTIN and then WaterMark for a Water order: the
            // first is reported as failing, and the item keeps WaterMark.
            var (order, notes) = Kitchen(KitchenOrderItemProcessingStatus.Processed, "0104601234567893215abc|" + WaterMark, 204);
            Assert.Contains(notes, n => n.Contains("Марка не прошла проверку")); // Cola's mark for Water
            Assert.Equal(WaterMark, order.ItemList.Single().MarkingCode);
        }

        [Fact]
        public void PayOrder_OfTheCook_ClosesTheOrder_AndTheChequeCarriesTheMarkingData()
        {
            // Served with no marks still closes the order; its cheque line for Cola carries tag
            // 1162 with Cola's GTIN and 2108:0.
            var (order, _) = Kitchen(KitchenOrderItemProcessingStatus.Served, "", 203);
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.Contains(_f.State.Messages.ToArray(), m => m.Contains($"Заказ успешно оплачен №{order.Number}"));
            Assert.Contains(_f.State.Messages.ToArray(), m => m.Contains("Cola 0.5 1 x") && m.Contains($"mark ###1162:{MarkingFixture.ColaGtin}|||2108:0"));
        }

        [Fact]
        public void CheckMark_NeedsTheProductsGtinInTheMarkingData()
        {
            // Reads the "status" field of the result, so these refusals arrive as results, not
            // JSON-RPC errors.
            string Check(int product, string mark) => (string)_f.Kiosk.Result("CheckMark", Id(product), mark, 120)["status"];
            Assert.Equal("OK", Check(203, ColaMark));
            Assert.Equal("ERROR", Check(204, ColaMark)); // another product's GTIN
            Assert.Equal("ERROR", Check(201, "0104601234000201215abc")); // Burger: no marking data
            Assert.Equal("ERROR", Check(203, "04601234567893")); // no DataMatrix
        }

        [Fact]
        public void PayOrder_UnknownOrUnpaidOrder_IsRefused()
        {
            // An unknown order id gets status ERROR in the result.
            Assert.Equal("ERROR", (string)_f.Kiosk.Result("PayOrder", Guid.NewGuid())["status"]);
            var id = Guid.NewGuid();
            // The order has a Burger but no payment.
            _f.State.Submit(_f.State.Data.Users[0].Id, new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = id }, new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = Guid.Parse(Id(201)), Amount = 1 } });
            var unpaid = _f.Kiosk.Call("PayOrder", id);
            // -32603 is the JSON-RPC internal error code; its message says the payments do not
            // cover the order.
            Assert.Equal(-32603, ErrorCode(unpaid));
            Assert.Contains("do not cover", (string)unpaid["error"]["message"]);
        }

        [Fact]
        public void GetDish_DraughtFromAKeg_TheFiscalAmountIsTheVolume()
        {
            var dish = _f.Kiosk.Result("getDish", "0104601234000888215keg");
            // The keg's GTIN resolves to Fries; fiscal tag 2108 is 41 and 1023 is 0.5 instead of
            // 1.
            Assert.Equal((Id(202), 41, 0.5), ((string)dish["dish"]["id"], (int)dish["fiscalData"]["2108"], (double)dish["fiscalData"]["1023"]));
        }

        [Fact]
        public void GetDish_MarkedProductWithoutDataMatrix_OrUnknownGtin_IsRefused()
        {
            Assert.Equal(1, ErrorCode(_f.Kiosk.Call("getDish", "04601234000204"))); // Water is marked: DatamatrixNotScanned
            var unknown = _f.Kiosk.Call("getDish", "0104601234000999215abc");
            Assert.Equal(0, ErrorCode(unknown)); // Undefined
            Assert.Contains("Can't find product by gtin 04601234000999", (string)unknown["error"]["message"]);
        }

        [Fact]
        public void GetExternalData_NotMarkingData_IsAnsweredWithFailure_AndTheDataStays()
        {
            // Calls the kioskPlugin's getExternalData through the host with a "menu" payload,
            // which is not marking data.
            var module = _f.State.GetExternalOperations().First(o => o.serviceName == "kioskPlugin").licenseModuleId;
            var request = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Params = new { type = "menu", data = new object[0] }, CorrelationId = Guid.NewGuid() }));
            var answer = JObject.Parse(Encoding.UTF8.GetString(_f.State.CallExternalOperation(module, "kioskPlugin", "getExternalData", request, "test")));
            Assert.False((bool)answer["IsSuccess"]);
            // Cola's marking GTIN is unchanged after the refused data.
            Assert.True(_f.HasGtin(Id(203), MarkingFixture.ColaGtin, 0));
        }
    }
}
