/*
 * Wraps the list of named attributes for a payment, adding at most one attribute chosen by the
 * first non-empty argument.
 */
namespace Get.Plugins.BravaTec.DTOs
{
  using System.Collections.Generic;
  using Newtonsoft.Json;

  public class PaymentAttributes
  {
    public PaymentAttributes()
    {
    }

    public PaymentAttributes(string hpalCard = "", string wallet = "", string giftCard = "", string manualCard = "", string giftCertificate = "")
    {
      // The list is created even when every argument is empty, so it then serializes as an empty
      // array rather than null.
      this.PaymentAttribute = new List<PaymentAttribute>();

      if (!string.IsNullOrEmpty(hpalCard))
      {
        this.PaymentAttribute.Add(new PaymentAttribute("card_type", hpalCard));
      }
      else if (!string.IsNullOrEmpty(wallet))
      {
        this.PaymentAttribute.Add(new PaymentAttribute("wallet_type", wallet));
      }
      else if (!string.IsNullOrEmpty(giftCard))
      {
        // Gift card values are sent as number, certificates as CouponTypeCode, and both card kinds
        // as card_type.
        this.PaymentAttribute.Add(new PaymentAttribute("number", giftCard));
      }
      else if (!string.IsNullOrEmpty(manualCard))
      {
        this.PaymentAttribute.Add(new PaymentAttribute("card_type", manualCard));
      }
      else if (!string.IsNullOrEmpty(giftCertificate))
      {
        this.PaymentAttribute.Add(new PaymentAttribute("CouponTypeCode", giftCertificate));
      }
    }

    [JsonProperty("paymentAttribute")]
    public List<PaymentAttribute> PaymentAttribute { get; set; }
  }
}
