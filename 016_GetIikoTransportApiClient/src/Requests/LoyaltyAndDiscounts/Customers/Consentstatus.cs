/*
 * Consent states; Unknown is zero, so unset values read as Unknown.
 */
namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers;
public enum ConsentStatus
{
    Unknown,
    Given,
    Revoked
}
