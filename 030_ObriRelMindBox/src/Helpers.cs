/*
 * Static helpers for the plugin: a check that the front and kiosk payment types can be combined
 * for bonus payment, phone normalization to digits, display-name building from a customer info
 * response, main-balance lookup, summing two rounding discounts on an order, a second-drink-free
 * check, line comparison and lenient enum parsing. The methods share no state apart from the
 * static IsSecondBlockReady flag. Several read the same settings, notably ProductIdPropName as the
 * key into a line's product Ids. IsSecondDrinkFree and GetSecondDrinkFreeLines both read the order
 * external data key "MindBoxSecondDrinkFree" and deserialize it as a JSON list of lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ObriRel.MindBox.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.MindBox
{
    public class Helpers
    {
        /// <summary>
        /// Static, so one value is shared across the whole process; it starts as false and nothing
        /// in this class reads or changes it.
        /// </summary>
        public static bool IsSecondBlockReady { get; set; } = false;

        /// <summary>
        /// Bonus payment is allowed only when both payment types are combinable and either their
        /// PrintCheque settings match or at least one of them is fiscalized or processed as a
        /// discount; a missing kiosk type, or any other mix, logs an error and returns false.
        /// </summary>
        public static bool IsBonusPaymentAvailable()
        {
            var paymentTypeKiosk = ExternalOperations.PaymentTypeKiosk;
            var paymentTypeFront = MindBoxPlugin.PaymentType;
            if (paymentTypeKiosk == null)
            {
                PluginContext.Log.Error("Kiosk payment type not found.");
                return false;
            }

            if (paymentTypeFront.IsCombinable && paymentTypeKiosk.IsCombinable
                && (paymentTypeFront.PrintCheque == paymentTypeKiosk.PrintCheque
                    || paymentTypeFront.FiscalizeAsDiscount || paymentTypeFront.ProcessAsDiscount
                    || paymentTypeKiosk.FiscalizeAsDiscount || paymentTypeKiosk.ProcessAsDiscount))
            {
                return true;
            }

            PluginContext.Log.Error("Payment with bonuses is unavailable at the kiosk. Non-combinable payment types are configured. Please configure the payment types correctly and restart iikoFront.");
            return false;
        }

        /// <summary>
        /// Strips every non-digit, then turns a leading 8 into 7; for example "8 (912) 345-67-89"
        /// becomes "9123456789" prefixed by 7, that is "79123456789".
        /// </summary>
        public static string NormalizePhoneNumber(string phoneNumber)
        {
            var digits = Regex.Replace(phoneNumber, "[^\\d]", "");
            if (digits.StartsWith("8"))
            {
                digits = "7" + digits.Substring(1);
            }
            if (digits.StartsWith("+"))
            {
                digits = digits.Substring(1);
            }

            return digits;
        }

        /// <summary>
        /// Builds "LastName FirstName" from the customer record, skipping blank parts; a space is
        /// appended after each part written, so a last name "L" alone gives "L ". When both parts
        /// are blank, the identifier passed in is returned instead.
        /// </summary>
        public static string GetFullName(CustomerInfoResponse customerInfo, string identifier)
        {
            var fullName = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(customerInfo.Customer.LastName))
            {
                fullName.Append(customerInfo.Customer.LastName);
            }

            if (fullName.Length > 0)
            {
                fullName.Append(" ");
            }

            if (!string.IsNullOrWhiteSpace(customerInfo.Customer.FirstName))
            {
                fullName.Append(customerInfo.Customer.FirstName);
            }

            if (fullName.Length > 0)
            {
                fullName.Append(" ");
            }

            if (fullName.Length == 0)
            {
                fullName.Append(identifier);
            }

            return fullName.ToString();
        }

        /// <summary>
        /// Returns an empty balance (no type, nothing available) when no balance has the configured
        /// system name.
        /// </summary>
        public static Balance GetBalance(CustomerInfoResponse customerBalanceResponse)
        {
            // If several balances share the configured system name, the first one in response
            // order is taken.
            return customerBalanceResponse.Balances
                .FirstOrDefault(i => i.SystemName == Properties.Settings.Default.MainBalanceValue) ?? new Balance();
        }

        /// <summary>
        /// Sums the DiscountSum of the first applied discount of each of two rounding discount
        /// types, matched by exact type name; a type that is not applied adds 0, so sums of 0.40
        /// and 0.15 give 0.55.
        /// </summary>
        public static decimal GetGuestRoundDiscount(IOrder order)
        {
            var guestRoundDiscountItem = order.AppliedDiscounts
                .FirstOrDefault(i => i.Discount.DiscountType.Name.Equals("Округление в пользу гостя"));
            var guestUnitPriceRoundDiscountItem = order.AppliedDiscounts
                .FirstOrDefault(i => i.Discount.DiscountType.Name.Equals("Округление цены за единицу в пользу гостя"));
            var guestRoundDiscount = guestRoundDiscountItem == null 
                ? decimal.Zero 
                : guestRoundDiscountItem.DiscountSum;
            var guestUnitPriceRoundDiscount = guestUnitPriceRoundDiscountItem?.DiscountSum ?? 0;

            return guestRoundDiscount + guestUnitPriceRoundDiscount;
        }

        /// <summary>
        /// Returns true only when the given item (a plain product, or else a compound's primary
        /// component) appears in the stored second-drink-free lines and in none of orderLines. The
        /// quantities of all stored lines must also add up to exactly the units of that item in the
        /// order. In addition, it needs a non-blank coupon, non-blank stored data and an active
        /// product whose number equals the SecondDrinkProduct setting.
        /// </summary>
        public static bool IsSecondDrinkFree(IOrder order, string coupon, List<Line> orderLines,
            IOrderProductItem product = null, IOrderCompoundItem productCompound = null)
        {
            var productItem = PluginContext.Operations.GetActiveProducts().FirstOrDefault(i =>
                i.Number.Equals(Properties.Settings.Default.SecondDrinkProduct) && i.IsActive);

            var secondDrinkFreeJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxSecondDrinkFree");

            // Any line in orderLines whose product id matches the item's number makes the item
            // ineligible.
            if (string.IsNullOrWhiteSpace(secondDrinkFreeJson) || string.IsNullOrWhiteSpace(coupon) || productItem == null
                || orderLines.Any(i => i.Product.Ids[Properties.Settings.Default.ProductIdPropName] == product?.Product?.Number
                                        || i.Product.Ids[Properties.Settings.Default.ProductIdPropName] == productCompound?.PrimaryComponent?.Product?.Number))
                return false;

            var secondDrinkFreeLines = JsonConvert.DeserializeObject<List<Line>>(secondDrinkFreeJson);

            // && binds tighter than ||, so this returns false on null, or when neither the product
            // number nor the compound's number is in the stored lines.
            if (secondDrinkFreeLines == null
                || !secondDrinkFreeLines.Any(i => i.Product.Ids[Properties.Settings.Default.ProductIdPropName] == product?.Product?.Number)
                && !secondDrinkFreeLines.Any(i => i.Product.Ids[Properties.Settings.Default.ProductIdPropName] == productCompound?.PrimaryComponent?.Product?.Number))
                return false;

            // Total over every stored line, not only the lines for this item.
            var secondDrinkFreeQuantity = secondDrinkFreeLines.Sum(i => i.Quantity);

            // Both lists filter on the number of the item given: the plain product's, or else the
            // compound's primary component's.
            var productNumber = product?.Product?.Number ?? productCompound?.PrimaryComponent?.Product?.Number;
            var productListFirst = order.Items.OfType<IOrderCompoundItem>().Where(i => i.PrimaryComponent.Product.Number == productNumber).ToList();
            var productListSecond = order.Items.OfType<IOrderProductItem>().Where(i => i.Product.Number == productNumber).ToList();

            // Counts units of this item in the order that also appear in the stored lines. For
            // example, stored quantities 1 and 1 give 2, and two order items with Amount 1 each
            // also give 2, so the result is true; a third such item makes it 3 and the result
            // false.
            var secondDrinkFreeQuantityFromOrder = (productListSecond
                                                          ?.Where(i => secondDrinkFreeLines
                                                              .Any(a => a.Product.Ids[Properties.Settings.Default.ProductIdPropName] == i?.Product?.Number))
                                                          ?.Sum(i => i.Amount) ?? 0)
                                                    + (productListFirst
                                                          ?.Where(i => secondDrinkFreeLines
                                                              .Any(a => a.Product.Ids[Properties.Settings.Default.ProductIdPropName] == i?.PrimaryComponent?.Product?.Number))
                                                          ?.Sum(i => i.Amount) ?? 0);

            return secondDrinkFreeQuantity == secondDrinkFreeQuantityFromOrder;
        }

        /// <summary>
        /// Deserializes the raw value of the same external data key that IsSecondDrinkFree reads.
        /// </summary>
        public static List<Line> GetSecondDrinkFreeLines(IOrder order)
        {
            return JsonConvert.DeserializeObject<List<Line>>(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxSecondDrinkFree"));
        }

        /// <summary>
        /// A null request line counts as equal; otherwise the line number, the quantity and the
        /// product id under the ProductIdPropName key must all match, and a null Product or Ids on
        /// both sides compares as equal nulls.
        /// </summary>
        public static bool AreLinesEqual(Line lineResponse, Line lineRequest)
        {
            if (lineRequest == null)
                return true;
            return lineResponse.LineNumber == lineRequest.LineNumber
                   && lineResponse.Quantity == lineRequest.Quantity
                   && lineResponse.Product?.Ids?[Properties.Settings.Default.ProductIdPropName] == lineRequest.Product?.Ids?[Properties.Settings.Default.ProductIdPropName];
        }

        /// <summary>
        /// Blank input becomes the name of default(T), and parsing ignores case, so "cash" matches
        /// a member Cash; any text that cannot be parsed also yields default(T) rather than
        /// throwing.
        /// </summary>
        public static T GetEnumValue<T>(string value) where T : struct, Enum
        {
            if (string.IsNullOrEmpty(value))
            {
                value = default(T).ToString();
            }
            if (!Enum.TryParse<T>(value.ToLower(), true, out var result))
            {
                return default(T);
            }
            return result;
        }
    }
}
