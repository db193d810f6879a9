/*
 * Maps one payment item to a payment entry. It keeps the item's sum as text and picks a mode and
 * attribute set from whichever optional card or wallet value is supplied.
 */
namespace Get.Plugins.BravaTec.DTOs
{
  using Resto.Front.Api.Data.Orders;
  using Resto.Front.Api.Data.Payments;
  using Newtonsoft.Json;

  public class Payment
  {
    public Payment()
    {
    }

    public Payment(IPaymentItem paymentItem, string hpalCard = "", string wallet = "", string giftCard = "", string manualCard = "", string giftCertificate = "")
    {
      this.Value = paymentItem.Sum.ToString();

      // Only the first non-empty argument in this order counts. hpalCard and manualCard both yield
      // mode Card with a card_type attribute.
      if (!string.IsNullOrEmpty(hpalCard))
      {
        this.Mode = "Card";
        this.PaymentAttributes = new PaymentAttributes(hpalCard);
      }
      else if (!string.IsNullOrEmpty(wallet))
      {
        this.Mode = "Wallet";
        this.PaymentAttributes = new PaymentAttributes("", wallet);
      }
      else if (!string.IsNullOrEmpty(giftCard))
      {
        this.Mode = "Gift Card";
        this.PaymentAttributes = new PaymentAttributes("", "", giftCard);
      }
      else if (!string.IsNullOrEmpty(manualCard))
      {
        this.Mode = "Card";
        this.PaymentAttributes = new PaymentAttributes("", "", "", manualCard);
      }
      else if (!string.IsNullOrEmpty(giftCertificate))
      {
        this.Mode = "Discount Coupon";
        this.PaymentAttributes = new PaymentAttributes("", "", "", "", giftCertificate);
      }
      else
      {
        // With no special value, cash kinds map to CASH and every other kind to CREDIT. The null
        // attributes are then left out of the JSON.
        this.Mode = paymentItem.Type.Kind == PaymentTypeKind.Cash ? "CASH" : "CREDIT";
        this.PaymentAttributes = null;
      }
    }

    [JsonProperty("mode")]
    public string Mode { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }

    [JsonProperty("paymentAttributes", NullValueHandling = NullValueHandling.Ignore)]
    public PaymentAttributes PaymentAttributes { get; set; }
  }
}
