/*
 * Converts a transport-layer WalletBalance into the kiosk loyalty WalletToReturn type.
 */
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers;
using WalletBalance = Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers.WalletBalance;

namespace ObriRel.Front.IIkoCard5.Helpers
{
    internal class WalletHelper
    {
        public static WalletToReturn ConvertFromTransportDtoToLoyaltyDto(WalletBalance walletBalance)
        {
            if (walletBalance != null)
            {
                // A ProgramType of exactly "Money" maps to "DEPOSIT", and every other value, null
                // included, maps to "BONUS". The int cast drops any fractional part, so a balance
                // of 12.9 would become 12.
                return new WalletToReturn
                {
                    Id = walletBalance.Id,
                    Name = walletBalance.Name,
                    Type = walletBalance.ProgramType == "Money" ? "DEPOSIT" : "BONUS",
                    Balance = (int)walletBalance.Balance
                };
            }

            // Null input yields an empty WalletToReturn with default field values, never null.
            return new WalletToReturn();
        }
    }
}
