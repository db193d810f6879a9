/*
 * Builds the payment list of a loyalty transaction from an order's payment items. For each of four
 * order external-data keys that is present, it finds the first matching payment item, adds an
 * entry with that kind's special attribute and records the item's id. Afterwards every unrecorded
 * item is added as a plain CASH or CREDIT entry. Entries thus come in the order manual card, gift
 * certificate, wallet, Hpal, then the remaining items in their original order.
 */
namespace Get.Plugins.BravaTec.DTOs
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Newtonsoft.Json;
  using Resto.Front.Api;
  using Resto.Front.Api.Data.Orders;
  using Resto.Front.Api.Data.Payments;

  /// <summary>
  /// Payment details
  /// </summary>
  public class PaymentDetails
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentDetails"/> class. 
    /// </summary>
    public PaymentDetails()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentDetails"/> class. 
    /// </summary>
    /// <param name="payments">Payments</param>
    /// <param name="order">Order</param>
    public PaymentDetails(List<IPaymentItem> payments, IOrder order)
    {
      this.Payment = new List<Payment>();
      // Holds the ids of payment items already given a special entry; the final loop skips every
      // item whose id is listed here.
      List<Guid> addedPaymentTypesGuids = new List<Guid>();

      // ручное закрытие
      string manualCardDataString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "ManualCard");
      if (!string.IsNullOrEmpty(manualCardDataString))
      {
        IReadOnlyList<IPaymentType> manualCardPaymentTypes =
          PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.ManualCardPaymentProcessor.PaymentSystemKey);

        // An item matches when its payment type is among the types currently active for the manual
        // card processor. Only the first such item gets the card type; any further ones fall
        // through to the plain loop.
        IPaymentItem manualCardPaymentItem = payments.FirstOrDefault(x => manualCardPaymentTypes.Any(y => y.Id == x.Type.Id));

        if (manualCardPaymentItem != null)
        {
          // Only the CardType of the stored JSON is used.
          var manualCardDataDto = JsonConvert.DeserializeObject<ManualCardDto>(manualCardDataString);
          addedPaymentTypesGuids.Add(manualCardPaymentItem.Id);
          this.Payment.Add(new Payment(manualCardPaymentItem, manualCard: manualCardDataDto.CardType));
        }
      }

      // Подарочные сертификаты
      string giftCertificateDataString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GiftCertificate");
      if (!string.IsNullOrEmpty(giftCertificateDataString))
      {
        IReadOnlyList<IPaymentType> giftCertificatePaymentTypes =
          PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.GiftCertificatePaymentProcessor.PaymentSystemKey);

        IPaymentItem giftCertificatePaymentItem = payments.FirstOrDefault(x => giftCertificatePaymentTypes.Any(y => y.Id == x.Type.Id));

        if (giftCertificatePaymentItem != null)
        {
          var giftCertificateData = JsonConvert.DeserializeObject<GiftCertificateDTO>(giftCertificateDataString);
          addedPaymentTypesGuids.Add(giftCertificatePaymentItem.Id);
          this.Payment.Add(new Payment(giftCertificatePaymentItem, giftCertificate: giftCertificateData.CertificateType));
        }
      }

      // BlueWallet
      string blueWalletDataString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BlueWallet_Transaction_Response");
      if (!string.IsNullOrEmpty(blueWalletDataString))
      {
        IReadOnlyList<IPaymentType> blueWalletPaymentTypes =
          PluginContext.Operations.GetActivePaymentTypes(BravaTecPlugin.BlueWalletPaymentProcessor.PaymentSystemKey);

        IPaymentItem blueWalletPaymentItem = payments.FirstOrDefault(x => blueWalletPaymentTypes.Any(y => y.Id == x.Type.Id));

        if (blueWalletPaymentItem != null)
        {
          addedPaymentTypesGuids.Add(blueWalletPaymentItem.Id);
          // Wallet entries carry the fixed wallet_type value Wallet; the stored response text is
          // only checked for presence.
          this.Payment.Add(new Payment(blueWalletPaymentItem, wallet: "Wallet"));
        }
      }

      // Hpal
      string hpalDataString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "HpalExternalData");
      if (!string.IsNullOrEmpty(hpalDataString))
      {
        var hpalInfo = JsonConvert.DeserializeObject<HpalExternalData>(hpalDataString);
        // Unlike the other kinds, Hpal matches by the payment type id saved in its external data,
        // and its Value becomes the card_type attribute.
        IPaymentItem hpalPaymentItem = payments.FirstOrDefault(x => x.Type.Id == hpalInfo.PaymentTypeId);

        if (hpalPaymentItem != null)
        {
          addedPaymentTypesGuids.Add(hpalPaymentItem.Id);
          this.Payment.Add(new Payment(hpalPaymentItem, hpalInfo.Value));
        }
      }

      // Items that no key claimed, including all items when no key is present, go through the
      // plain Payment constructor.
      foreach (var otherPaymentItem in payments.Where(x => !addedPaymentTypesGuids.Contains(x.Id)))
      {
        this.Payment.Add(new Payment(otherPaymentItem));
      }
    }

    [JsonProperty("payment")]
    public List<Payment> Payment { get; set; }
  }
}
