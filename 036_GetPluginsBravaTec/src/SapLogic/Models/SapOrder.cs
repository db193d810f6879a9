/*
 * Builds the SAP sales or returns record for a front-office order, ready to serialize with
 * Json.NET. The constructor sets the times, the transaction number and the operator. It then turns
 * each kept non-deleted item into a LineItem with its summed discounts. Next it turns each payment
 * into a Tender, handing cash tenders their share of the change. Each tender that is not cash then
 * gets a Dtos.Card, unless the only tender is cash. Read-only properties take the store id and
 * currency from settings and the plugin when the record is serialized.
 */
namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Get.Plugins.BravaTec.Properties;

    public class SapOrder
    {
        /// <summary>
        /// Parameterless constructor for Json.NET, which fills the properties straight from JSON.
        /// </summary>
        [JsonConstructor]
        public SapOrder()
        {
        }

        /// <summary>
        /// isReturn selects RETURNS and the return id for the transaction number, and is passed on
        /// to each LineItem.
        /// </summary>
        public SapOrder(IOrder order, bool isReturn = false)
        {
            this.OrderOpened = order.OpenTime.ToString("yyyyMMddHHmmss");
            // OrderClosed stays null while the order has no close time.
            if (order.CloseTime != null)
            {
                this.OrderClosed = order.CloseTime.Value.ToString("yyyyMMddHHmmss");
            }

            this.TransactionType = isReturn ? "RETURNS" : "SALES";
            this.TransactionNumber = this.GetTransactionNumber(isReturn, order);
            var isEMenuOrder = false;
            // eMenu orders, matched in any letter case, take the operator from settings rather
            // than the cashier, and the flag is passed on to each LineItem.
            if (String.Equals(order.OriginName, "eMenu", StringComparison.OrdinalIgnoreCase))
            {
                isEMenuOrder = true;
                this.OperatorId = Settings.Default.EmployeeIdForEMenu + "/" + Settings.Default.EmployeeNameForEMenu;
            }
            else
            {
                this.OperatorId = order.Cashier.Code + "/" + order.Cashier.Name;
            }

            this.Customers = new Customer(order);
            // Uses the cash register of the first point of sale on this terminal; First throws
            // when the terminal has none.
            this.WorkstationCode = PluginContext.Operations.GetHostTerminalPointsOfSale().First().CashRegister.Number.ToString();
            var lineItems = new List<LineItem>();
            // Product, service and compound items alike; each kind is told apart below.
            var items = order.Items.Where(i => !i.Deleted).ToList();
            // Optional order external data holding JSON of Guid keys to decimal values; absent or
            // empty data gives null, and every LineItem receives the same dictionary.
            var yellowbarcodereferencekey = order.TryGetOrderExternalDataByKey("YellowBarcodeItems");
            var yellowBarcodeItems = !string.IsNullOrEmpty(yellowbarcodereferencekey)
                                     ? JsonConvert
                                        .DeserializeObject<Dictionary<Guid, decimal>>(
                                            yellowbarcodereferencekey)
                                     : null;
            var counter = 0;
            // The bound is recounted from order.Items on each pass and equals items.Count, so
            // items[i] stays in range.
            for (var i = 0; i < order.Items.Where(item => !item.Deleted).ToArray().Count(); i++)
            {
                // Items whose product, service or primary-component description yields no article
                // are skipped before the counter moves.
                if (items[i] is IOrderProductItem && string.IsNullOrEmpty(LineItem.TryParseArticleFromDescription(((IOrderProductItem) items[i]).Product.Description))) continue;
                if (items[i] is IOrderServiceItem && string.IsNullOrEmpty(LineItem.TryParseArticleFromDescription(((IOrderServiceItem) items[i]).Service.Description))) continue;
                if (items[i] is IOrderCompoundItem && string.IsNullOrEmpty(LineItem.TryParseArticleFromDescription(((IOrderCompoundItem) items[i]).PrimaryComponent.Product.Description))) continue;
                // When the order has no applied discounts the item is skipped as well, so such an
                // order produces no line items.
                if (order.AppliedDiscounts == null) continue;
                // Sums every applied discount's amount per order item id; for example, two
                // discounts giving the same item 5 and 3 yield 8 for that id.
                var result = order.AppliedDiscounts
                                  .SelectMany(
                                      x =>
                                      x.DiscountSumByOrderItemId.Select(
                                          d =>
                                          new
                                          {
                                              DiscountItemId = d.Key,
                                              Sum = d.Value
                                          }))
                                  .GroupBy(x => x.DiscountItemId)
                                  .ToDictionary(g => g.Key, g => g.Sum(x => x.Sum));
                var appliedDiscountItems = order.AppliedDiscounts;
                // counter rises only for kept items. It is passed by reference, as is lineItems,
                // so whatever LineItem changes in either carries over to later items.
                counter++;
                PluginContext.Log.Info($"{((items[i] as IOrderProductItem)?.Product ?? (items[i] as IOrderServiceItem)?.Service ?? (items[i] as IOrderCompoundItem)?.PrimaryComponent.Product)?.Name} is being recorded in LineItems");
                lineItems.Add(new LineItem(ref counter, items[i], result, appliedDiscountItems, isReturn, ref lineItems, isEMenuOrder, yellowBarcodeItems));
            }

            this.LineItems = lineItems;

            this.Tenders = new List<Tender>();
            var hpalExtData = order.TryGetOrderExternalDataByKey("HpalExternalData");
            var manualCardExrData = order.TryGetOrderExternalDataByKey("ManualCard");
            var giftCertificateExtData = order.TryGetOrderExternalDataByKey("GiftCertificate");
            var payments = order.Payments;
            decimal? cashChangeSum = null;
            // Change is whatever was paid beyond ResultSum. With ResultSum 80 and payments of card
            // 50 and cash 50 it is 20; it stays null when the sums match.
            if (order.ResultSum != payments.Sum(p => p.Sum))
            {
                cashChangeSum = payments.Sum(p => p.Sum) - order.ResultSum;
            }
            for (var i = 0; i < order.Payments.Count; i++)
            {
                // Sequence numbers start at 1 and follow payment order; each cash tender takes off
                // what is left of the change sum.
                decimal? change = cashChangeSum == null ? null : Math.Min(payments[i].Sum, cashChangeSum.Value);
                // Tender applies the change value only to cash payments. In the example, the card
                // tender receives 20 but keeps 50, while the cash tender becomes 30 and the
                // remaining change drops to 0.
                this.Tenders.Add(new Tender(i + 1, payments[i], change, hpalExtData, manualCardExrData, giftCertificateExtData));
                if (payments[i].Type.Kind == PaymentTypeKind.Cash)
                {
                    cashChangeSum -= change;
                }
            }

            this.Cards = new List<Dtos.Card>();
            // A lone cash tender leaves Cards empty and returns before the zero-tender check
            // below.
            if (this.Tenders.Count == 1 && this.Tenders.First().InnerTypeCode == InnerTypeCode.Cash)
            {
                return;
            }

            // Card records follow the tenders' sequence order.
            foreach (var tender in this.Tenders.Where(p => p.InnerTypeCode != InnerTypeCode.Cash))
            {
                this.Cards.Add(new Dtos.Card(tender, order));
            }

            // With no payments at all, one zero-amount cash tender is added, so the record never
            // goes out with an empty tender list.
            if (!this.Tenders.Any())
            {
                this.Tenders.Add(new Tender(1));
            }
        }

        /// <summary>
        /// Read from settings each time the record is serialized, not stored.
        /// </summary>
        [JsonProperty("retailStoreId")]
        public string RetailStoreId => Settings.Default.POS_Id;

        [JsonProperty("orderOpened")]
        public string OrderOpened { get; set; }

        [JsonProperty("orderClosed")]
        public string OrderClosed { get; set; }

        [JsonProperty("transactionType")]
        public string TransactionType { get; set; }

        [JsonProperty("workstationCode")]
        public string WorkstationCode { get; set; }

        [JsonProperty("transactionNumber")]
        public string TransactionNumber { get; set; }

        [JsonProperty("transactionCurrencyCode")]
        public string TransactionCurrencyCode => BravaTecPlugin.CurrencyCode;

        [JsonProperty("operatorId")]
        public string OperatorId { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [JsonProperty("customers", NullValueHandling = NullValueHandling.Ignore)]
        public Customer Customers { get; set; }

        [JsonProperty("lineItems")]
        public List<LineItem> LineItems { get; set; }

        [JsonProperty("tenders")]
        public List<Tender> Tenders { get; set; }

        [JsonProperty("cards")]
        public List<Dtos.Card> Cards { get; set; }

        /// <summary>
        /// Joins the POS id, the date as yyMMdd, the sale or return id and the last four digits of
        /// the order number. Order 7 gives 0007 and order 12345 gives 2345. The date comes from the
        /// clock when the record is built, not from the order.
        /// </summary>
        private string GetTransactionNumber(bool isReturn, IOrder order)
        {
            var saleId = isReturn ? BravaTecPlugin.ReturnId : BravaTecPlugin.SaleId;
            var orderNumber = order.Number.ToString("D4");
            var left = orderNumber.Length > 4
                           ? orderNumber.Remove(0, orderNumber.Length - 4)
                           : orderNumber;
            return $"{Settings.Default.POS_Id}{DateTime.Now:yyMMdd}{saleId}{left}";
        }
    }
}
