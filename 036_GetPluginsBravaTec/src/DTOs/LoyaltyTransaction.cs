/*
 * Builds the JSON body of a loyalty transaction from a front-end order and an optional customer
 * phone. The constructor fills every field in one pass. It sums discounts per order item and hands
 * them, with the non-deleted items, to LineItems. It then derives the total discount and tax from
 * those line items and passes payments to PaymentDetails. The parameterless constructor leaves all
 * fields unset.
 */
namespace Get.Plugins.BravaTec.DTOs
{
  using System;
  using System.Linq;
  using Newtonsoft.Json;
  using Resto.Front.Api;
  using Resto.Front.Api.Data.Orders;
  using Resto.Front.Api.Data.Payments;
  using System.Collections.Generic;
  using Get.Plugins.BravaTec.Helpers;
  using Resto.Front.Api.Data.Common;

  public class LoyaltyTransaction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LoyaltyTransaction"/> class. 
    /// </summary>
    public LoyaltyTransaction()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LoyaltyTransaction"/> class. 
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="phone">Phone</param>
    public LoyaltyTransaction(IOrder order, string phone)
    {
      // An empty or null phone marks the customer as not interested. Because Id checks for any
      // type other than regular, this also selects the ReturnId segment there, and Customer stays
      // null.
      this.Type = string.IsNullOrEmpty(phone) ? "not_interested" : "regular";
      this.Id = this.GetTransactionNumber(!string.Equals(this.Type, "regular"), order);
      this.BillingDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ");
      this.GrossAmount = order.FullSum.ToString();
      this.CurrencyCode = BravaTecPlugin.CurrencyCode;
      this.Customer = !string.IsNullOrEmpty(phone) ? new Customer(phone) : null;

      var order_discount = order.AppliedDiscounts;
      var discount_dist = new Dictionary<Guid, decimal>();
      try
      {
        // Merges the per-item amounts of every applied discount into one total per order item id.
        // For example, two discounts giving an item 10 and 5 yield 15 for it. With no discounts
        // the empty dictionary is kept; on an exception it is logged and the empty dictionary is
        // also kept.
        discount_dist =
          order_discount != null && order_discount.Count > 0 ?
          order_discount
          .SelectMany(x => x.DiscountSumByOrderItemId.Select(d => new { DiscountItemId = d.Key, Sum = d.Value }))
          .GroupBy(x => x.DiscountItemId)
          .ToDictionary(g => g.Key, g => g.Sum(x => x.Sum))
          : discount_dist;
      }
      catch (Exception exp)
      {
        PluginContext.Log.Info(string.Format("{0}", exp));
      }

      // Deleted items are dropped here, so they never reach line items or the discount and tax
      // totals.
      this.LineItems = new LineItems(order.Items.Where(x => !x.Deleted).ToList(), discount_dist);

      // The sign is removed after summing, so line-item values of -10 and -5 give a discount of
      // 15.
      var discount = Math.Abs(this.LineItems.LineItem
        .Where(i => !string.IsNullOrEmpty(i.DiscountValue))
        .Sum(x => decimal.Parse(x.DiscountValue))).ToString();
      this.Discount = string.IsNullOrEmpty(discount) ? string.Empty : discount;

      this.Amount = order.ResultSum.ToString();

      this.PaymentDetails = new PaymentDetails(order.Payments.ToList(), order);

      // tax_amount is the sum of line-item Tax values, passed through
      // DecimalConverted.GetFloatingPointNumber; cashier_id is the waiter's code.
      this.ExtendedFields = new ExtendedFields(new List<Field>()
      {
        new Field()
        {
          Name = "tax_amount",
          Value = DecimalConverted.GetFloatingPointNumber(this.LineItems.LineItem.Sum(x => x.Tax)).ToString(),
        },
        new Field()
        {
          Name = "cashier_id",
          Value = order.Waiter.Code,
        }
      });
    }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("billingDate")]
    public string BillingDate { get; set; }

    [JsonProperty("grossAmount")]
    public string GrossAmount { get; set; }

    [JsonProperty("discount")]
    public string Discount { get; set; }


    [JsonProperty("amount")]
    public string Amount { get; set; }

    [JsonProperty("currencyCode")]
    public string CurrencyCode { get; set; }

    [JsonProperty("customer")]
    public Customer Customer { get; set; }

    [JsonProperty("extendedFields")]
    public ExtendedFields ExtendedFields { get; set; }

    /// <summary>
    /// Left out of the JSON while null, and the constructor never sets it; a null Customer, by
    /// contrast, is still written as null.
    /// </summary>
    [JsonProperty("customFields", NullValueHandling = NullValueHandling.Ignore)]
    public CustomFields CustomFields { get; set; }

    [JsonProperty("lineItems")]
    public LineItems LineItems { get; set; }

    [JsonProperty("paymentDetails")]
    public PaymentDetails PaymentDetails { get; set; }

    /// <summary>
    /// Transaction Number
    /// </summary>
    /// <param name="isReturn">bool</param>
    /// <param name="order">Order</param>
    /// <returns>Transaction</returns>
    private string GetTransactionNumber(bool isReturn, IOrder order)
    {
      // The id is the POS id, then the date as yyMMdd, then the sale or return marker, then the
      // order number padded to four digits and cut to its last four. For example, order 7 becomes
      // 0007 and order 12345 becomes 2345.
      var strPositiveId = isReturn ? BravaTecPlugin.ReturnId : BravaTecPlugin.SaleId;
      var strOrderNumber = order.Number.ToString("D4");
      var trimmedOrderNumber = strOrderNumber.Length > 4 ? strOrderNumber.Remove(0, strOrderNumber.Length - 4) : strOrderNumber;
      return $"{Properties.Settings.Default.POS_Id}{DateTime.Now:yyMMdd}{strPositiveId}{trimmedOrderNumber}";
    }

  }
}
