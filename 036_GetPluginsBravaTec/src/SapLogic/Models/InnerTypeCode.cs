/*
 * Eight members without explicit values, so they are numbered 0 through 7 in declaration order.
 */
namespace Get.Plugins.BravaTec.SapLogic.Models
{
  public enum InnerTypeCode
  {
    Cash,
    BlueWallet,
    GiftCard,
    Hpal,
    ManualCard,
    GiftCertificate,
    EMenuBlueWallet,
    EMenuCardQR
  }
}
