/*
 * Combo price modification kinds; with no converter attribute, the defaults number them 0–4.
 */
namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation;

public enum PriceModificationTypes
{
    FixedComboPrice,
    FixedPositionPrice,
    CheapestPositionDiscount,
    MostExpensivePositionDiscount,
    PercentageDiscountForEachPosition
}
