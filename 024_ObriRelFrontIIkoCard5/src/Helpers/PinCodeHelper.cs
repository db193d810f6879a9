/*
 * Extracts a PIN code of 4 to 6 digits from a customer's UserData text. If the customer or
 * UserData is null, an error message is shown on the front and the method returns false. Otherwise
 * the text is scanned for runs of digits, and the first qualifying run that ends at a non-digit
 * wins.
 */
using System;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers;
using Resto.Front.Api;

namespace ObriRel.Front.IIkoCard5.Helpers
{
    internal class PinCodeHelper
    {
        internal static bool TryGetPinCode(CustomerInfoResponse customerInfo, out string code)
        {
            if (customerInfo?.UserData == null)
            {
                PluginContext.Operations.AddErrorMessage($"Для гостя {customerInfo?.Name} {customerInfo?.Surname} {customerInfo?.Phone} пин код не задан в iiko.biz в поле \"Tехническая информация\"", "External IikoCard Plugin");
                code = String.Empty;
                return false;
            }

            var testCode = customerInfo.UserData.ToString();

            var parsedCode = String.Empty;
            var countParsed = 0;

            code = String.Empty;

            // The string is scanned one character at a time: digits extend the current run, and
            // each non-digit either accepts the run or resets it.
            foreach (var item in testCode)
            {
                if (char.IsDigit(item))
                {
                    parsedCode += item.ToString();
                    countParsed++;
                }
                else
                {
                    // A run that is too short or longer than six digits is thrown away at the next
                    // non-digit. For example, in "1234567-2468" the seven-digit run resets and
                    // "2468" is returned.
                    if (countParsed >= 4 && countParsed <= 6)
                    {
                        break;
                    }

                    parsedCode = String.Empty;
                    countParsed = 0;
                }
            }

            // Control reaches here when no qualifying run ended at a non-digit. A run at the very
            // end still counts, so "pin 12345" returns "12345", while "1234567" returns false
            // without any log entry.
            if (parsedCode.Length == 0 || countParsed < 4 || countParsed > 6)
            {
                return false;
            }

            code = parsedCode;

            PluginContext.Log.Info("Parsed pin code");

            return true;
        }
    }
}
