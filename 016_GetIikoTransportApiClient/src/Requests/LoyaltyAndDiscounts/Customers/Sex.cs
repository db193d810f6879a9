/*
 * Customer sex; NotSpecified is zero and so is the default value.
 */
namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers;
public enum Sex
{
    NotSpecified,
    Male,
    Female
}
