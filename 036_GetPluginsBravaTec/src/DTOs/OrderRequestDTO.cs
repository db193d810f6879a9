/*
 * Builds the JSON request that reports a POS order as a loyalty transaction. OrderRequestDTO wraps
 * a single LoyaltyTransaction built from the order and phone, tagged with the till entity code
 * from settings, and ChangeTransactionToRefund rewrites that transaction as a return. LineItems
 * turns the order's root items into LineItem entries. Each entry computes rate, amount, discount
 * and VAT from its item and the per-item discount map, then folds the totals of its non-deleted
 * modifiers into itself. Tax stays out of the JSON itself and travels only as a vat_amount
 * extended field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Get.Plugins.BravaTec.Helpers;
using Resto.Front.Api.Data.Common;
using System;
using Get.Plugins.BravaTec.SapLogic.Models;

namespace Get.Plugins.BravaTec.DTOs
{
    public class OrderRequestDTO
    {
        public OrderRequestDTO()
        {

        }

        /// <summary>
        /// Sets entityType to the fixed value TILL and entityCode from the EntityCode setting. The
        /// list gets exactly one transaction, which is the entry ChangeTransactionToRefund reads.
        /// </summary>
        public OrderRequestDTO(IOrder order, string phone)
        {
            EntityCode = Properties.Settings.Default.EntityCode;
            EntityType = "TILL";
            LoyaltyTransactions = new List<LoyaltyTransaction>
            {
                new LoyaltyTransaction(order, phone)
            };
        }

        [JsonProperty("loyalty-transactions")]
        public List<LoyaltyTransaction> LoyaltyTransactions { get; set; }

        [JsonProperty("entityType")]
        public string EntityType { get; set; }

        [JsonProperty("entityCode")]
        public string EntityCode { get; set; }

        /// <summary>
        /// Turns the first transaction into a refund. A type of regular becomes return, and any
        /// other type becomes not_interested_return, so a second call on the same object yields
        /// not_interested_return. First throws if the list is null or empty.
        /// </summary>
        public void ChangeTransactionToRefund()
        {
            var transaction = LoyaltyTransactions.First();
            transaction.Type = (transaction.Type == "regular") ? "return" : "not_interested_return";
            // The index of the replaced character is the POS_Id length plus 6. With a POS_Id of
            // "12" that is index 8, the ninth character, which is removed, and ReturnId's text
            // goes in its place. An Id shorter than centerPosition + 1 makes Remove throw
            // ArgumentOutOfRangeException.
            int centerPosition = Properties.Settings.Default.POS_Id.Length + 6;
            transaction.Id =
             transaction.Id.Remove(centerPosition, 1).Insert(centerPosition, BravaTecPlugin.ReturnId);
        }
    }

    /// <summary>
    /// Wraps a list of name/value fields under the key extendedField. The single-field constructor
    /// is how LineItem attaches its vat_amount.
    /// </summary>
    public class ExtendedFields
    {
        public ExtendedFields()
        {

        }

        public ExtendedFields(Field field)
        {
            ExtendedField = new List<Field>() { field };
        }

        public ExtendedFields(List<Field> extendedField)
        {
            ExtendedField = extendedField;
        }

        [JsonProperty("extendedField")]
        public List<Field> ExtendedField { get; set; }
    }

    public class LineItem
    {
        public LineItem()
        {

        }

        /// <summary>
        /// Builds the line for one modifier of a product or compound item. The root-item
        /// constructor keeps only this line's rate, tax, amount and discount, added into the
        /// parent. parentAmount is the parent's quantity and divides the tax in the VAT-exclusive
        /// branch, so a zero quantity there throws DivideByZeroException.
        /// </summary>
        public LineItem(int number, IOrderModifierItem modifierItem, Dictionary<Guid, decimal> discountsItems,
            decimal parentAmount)
        {
            Number = number.ToString();
            Quantity = modifierItem.Amount.ToString();
            Amount = modifierItem.ResultSum.ToString();
            // Code is the SapArticle read from JSON stored in the product description, and it is
            // null when that JSON deserializes to null.
            Code = JsonConvert.DeserializeObject<Description>(modifierItem.Product.Description)?.SapArticle;
            Description = modifierItem.Product.Name;
            // Discounts are looked up by the item's Id, and an item missing from the map gets 0.
            var discount = discountsItems.TryGetValue(modifierItem.Id, out decimal discountOut)
                ? discountOut
                : 0m;

            // Only the magnitude is sent, so a discount of -3 and one of 3 both give discountValue
            // "3".
            DiscountValue = Math.Abs(discount).ToString();
            // When prices exclude VAT, tax is computed on top as (Cost - discount) / 100 *
            // TaxPercent, rounded to two places. For Cost 10, discount 0 and 20% that is 2.00, and
            // with parentAmount 2 the rate becomes Price + 1.
            if (!Properties.Settings.Default.PriceIncludesVAT)
            {
                var costDiscounted = modifierItem.Cost - discount;
                Tax = modifierItem.TaxPercent == null || modifierItem.TaxPercent == 0 ? 0 : Math.Round((costDiscounted / 100) * modifierItem.TaxPercent.Value, 2);
                Rate = (modifierItem.Price + Tax / parentAmount).ToString();
            }
            else
            {
                // When prices include VAT, the tax is taken out of ResultSum as ResultSum * p /
                // (100 + p). For example, ResultSum 120 at 20% gives 2400 / 120 = 20, and Rate
                // stays the plain price.
                if (modifierItem.TaxPercent == null || modifierItem.TaxPercent == 0)
                {
                    Tax = 0;
                }
                else
                {
                    var tax = modifierItem.ResultSum * modifierItem.TaxPercent.Value;
                    var tax2 = 100 + modifierItem.TaxPercent.Value;
                    Tax = (tax / tax2).GetFloatingPointNumber();
                }

                Rate = modifierItem.Price.ToString();
            }
        }

        /// <summary>
        /// Builds a line for a product, service or compound item. Any exception is logged and
        /// swallowed, which leaves a partly filled line without extended fields.
        /// </summary>
        public LineItem(int number, IOrderRootItem rootItem, Dictionary<Guid, decimal> discountsItems)
        {
            try
            {
                Number = number.ToString();

                var discount = discountsItems.TryGetValue(rootItem.Id, out decimal discountOut)
                    ? discountOut
                    : 0m;

                // Each supported kind sets Quantity, Amount, Code, Description, DiscountValue, Tax
                // and Rate the same way the modifier constructor does. The kinds differ in where
                // the values come from and in how tax is spread over the rate.
                switch (rootItem)
                {
                    case IOrderProductItem productItem:
                        {
                            Quantity = productItem.Amount.ToString();
                            Amount = productItem.ResultSum.ToString();
                            Code = JsonConvert.DeserializeObject<Description>(productItem.Product.Description)?.SapArticle;
                            Description = productItem.Product.Name;
                            DiscountValue = Math.Abs(discount).ToString();
                            if (!Properties.Settings.Default.PriceIncludesVAT)
                            {
                                var costDiscounted = productItem.Cost - discount;
                                Tax = productItem.TaxPercent == null || productItem.TaxPercent == 0 ? 0 : Math.Round((costDiscounted / 100) * productItem.TaxPercent.Value, 2);
                                // Tax here covers the whole quantity, so dividing by Amount adds
                                // the per-unit share to the rate. For example, Price 5, Amount 2
                                // and Tax 2 give rate 6.
                                Rate = (productItem.Price + Tax / productItem.Amount).ToString();
                            }
                            else
                            {
                                if (productItem.TaxPercent == null || productItem.TaxPercent == 0)
                                {
                                    Tax = 0;
                                }
                                else
                                {
                                    var tax = productItem.ResultSum * productItem.TaxPercent.Value;
                                    var tax2 = 100 + productItem.TaxPercent.Value;
                                    Tax = (tax / tax2).GetFloatingPointNumber();
                                }

                                Rate = productItem.Price.ToString();
                            }

                            // A line is built for every non-deleted modifier, numbered from 1 on
                            // its own, with the product's quantity as parentAmount. These lines
                            // are not kept; only their totals are used.
                            var newItems = new List<LineItem>();
                            var modifiersProduct = productItem.AssignedModifiers.Where(x => !x.Deleted).ToList();
                            for (var i = 0; i < modifiersProduct.Count(); i++)
                            {
                                newItems.Add(new LineItem(i + 1, modifiersProduct[i], discountsItems, productItem.Amount));
                            }

                            // With no live modifiers, the product's own values stand unchanged.
                            if (newItems.Count <= 0)
                            {
                                break;
                            }

                            // Rate, Amount and DiscountValue are stored as strings, so they are
                            // parsed back to decimal before summing. ToString and decimal.Parse
                            // both use the current culture, which keeps the round trip consistent.
                            // Tax is already a decimal.
                            Rate = (decimal.Parse(Rate) + newItems.Sum(x => decimal.Parse(x.Rate))).ToString();
                            Tax += newItems.Sum(x => x.Tax);
                            Amount = (decimal.Parse(Amount) + newItems.Sum(x => decimal.Parse(x.Amount))).ToString();
                            DiscountValue = Math.Abs((decimal.Parse(DiscountValue) + newItems.Sum(x => decimal.Parse(x.DiscountValue)))).ToString();
                            break;
                        }
                    case IOrderServiceItem serviceItem:
                        {
                            // A service always counts as quantity 1, and its whole tax is added to
                            // the rate rather than a per-unit share.
                            Quantity = 1.ToString();
                            Amount = serviceItem.ResultSum.ToString();
                            Code = JsonConvert.DeserializeObject<Description>(serviceItem.Service.Description)?.SapArticle;
                            Description = serviceItem.Service.Name;
                            DiscountValue = Math.Abs(discount).ToString();
                            if (!Properties.Settings.Default.PriceIncludesVAT)
                            {
                                var costDiscounted = serviceItem.Cost - discount;
                                Tax = serviceItem.TaxPercent == null || serviceItem.TaxPercent == 0 ? 0 : Math.Round((costDiscounted / 100) * serviceItem.TaxPercent.Value, 2);
                                Rate = (serviceItem.Price + Tax).ToString();
                            }
                            else
                            {
                                if (serviceItem.TaxPercent == null || serviceItem.TaxPercent == 0)
                                {
                                    Tax = 0;
                                }
                                else
                                {
                                    var tax = serviceItem.ResultSum * serviceItem.TaxPercent.Value;
                                    var tax2 = 100 + serviceItem.TaxPercent.Value;
                                    Tax = (tax / tax2).GetFloatingPointNumber();
                                }

                                Rate = serviceItem.Price.ToString();
                            }
                            break;
                        }
                    case IOrderCompoundItem compoundItem:
                        {
                            Quantity = compoundItem.Amount.ToString();
                            // Amount, code, name and tax all come from the primary component. The
                            // modifiers folded in below are the compound item's common modifiers,
                            // divided by its Amount.
                            Amount = compoundItem.PrimaryComponent.ResultSum.ToString();
                            Code = JsonConvert.DeserializeObject<Description>(compoundItem.PrimaryComponent.Product.Description)?.SapArticle;
                            Description = compoundItem.PrimaryComponent.Product.Name;
                            DiscountValue = Math.Abs(discount).ToString();
                            if (Properties.Settings.Default.PriceIncludesVAT == false)
                            {
                                var costDiscounted = compoundItem.PrimaryComponent.Cost - discount;
                                Tax = compoundItem.PrimaryComponent.TaxPercent != null && compoundItem.PrimaryComponent.TaxPercent != 0
                                    ? Math.Round((costDiscounted / 100) * compoundItem.PrimaryComponent.TaxPercent.Value, 2)
                                    : 0;
                                Rate = (compoundItem.PrimaryComponent.Price + Tax / compoundItem.Amount).ToString();
                            }
                            else
                            {
                                if (compoundItem.PrimaryComponent.TaxPercent == null || compoundItem.PrimaryComponent.TaxPercent == 0)
                                {
                                    Tax = 0;
                                }
                                else
                                {
                                    var tax = compoundItem.PrimaryComponent.ResultSum * compoundItem.PrimaryComponent.TaxPercent.Value;
                                    var tax2 = 100 + compoundItem.PrimaryComponent.TaxPercent.Value;
                                    Tax = (tax / tax2).GetFloatingPointNumber();
                                }

                                Rate = compoundItem.PrimaryComponent.Price.ToString();
                            }

                            var newItems = new List<LineItem>();
                            var modifiersProduct = compoundItem.CommonModifiers.Where(x => !x.Deleted).ToList();
                            for (var i = 0; i < modifiersProduct.Count(); i++)
                            {
                                newItems.Add(new LineItem(i + 1, modifiersProduct[i], discountsItems, compoundItem.Amount));
                            }

                            if (newItems.Count <= 0)
                            {
                                break;
                            }

                            Rate = (decimal.Parse(Rate) + newItems.Sum(x => decimal.Parse(x.Rate))).ToString();
                            Tax += newItems.Sum(x => x.Tax);
                            Amount = (decimal.Parse(Amount) + newItems.Sum(x => decimal.Parse(x.Amount))).ToString();
                            DiscountValue = Math.Abs((decimal.Parse(DiscountValue) + newItems.Sum(x => decimal.Parse(x.DiscountValue)))).ToString();
                            break;
                        }
                    // An unsupported item keeps null text fields and zero tax but still reaches
                    // the vat_amount step below, so it gets ExtendedFields and LineItems keeps it.
                    default:
                        PluginContext.Log.Warn($"Unsupported type of root item '{rootItem.GetType()}'");
                        break;
                }

                // Tax itself is marked JsonIgnore, so this field is how the VAT reaches the JSON.
                // Because ExtendedFields is set last, it is non-null only when no step above
                // threw.
                var vatAmountField = new Field
                {
                    Name = "vat_amount",
                    Value = Tax.ToString()
                };
                ExtendedFields = new ExtendedFields(vatAmountField);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// Rate, quantity, discount and amount are sent as strings formatted with the current
        /// culture.
        /// </summary>
        [JsonProperty("rate")]
        public string Rate { get; set; }

        [JsonProperty("quantity")]
        public string Quantity { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("discountValue")]
        public string DiscountValue { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }

        /// <summary>
        /// Kept as a decimal so parent lines can sum modifier tax; it is left out of the JSON and
        /// sent only through vat_amount.
        /// </summary>
        [JsonIgnore]
        public decimal Tax { get; set; }

        [JsonProperty("extendedFields")]
        public ExtendedFields ExtendedFields { get; set; }
    }

    public class LineItems
    {
        public LineItems()
        {

        }

        /// <summary>
        /// Each line is numbered by the item's index in orderItems plus 1, so skipped items leave
        /// gaps. For example, a described product, a product with an empty description and a
        /// described service give lines numbered "1" and "3".
        /// </summary>
        public LineItems(List<IOrderRootItem> orderItems, Dictionary<Guid, decimal> discountsItems)
        {
            LineItem = new List<LineItem>();
            for (var i = 0; i < orderItems.Count(); i++)
            {
                // Products, services and compound items whose description is null or empty are
                // skipped, since that description holds the JSON with the SAP article code. Other
                // item kinds pass all three checks.
                if (!(orderItems[i] is IOrderProductItem productItem) ||
                    !string.IsNullOrEmpty(productItem.Product.Description))
                {
                    if (!(orderItems[i] is IOrderServiceItem serviceItem) ||
                        !string.IsNullOrEmpty(serviceItem.Service.Description))
                    {
                        if (!(orderItems[i] is IOrderCompoundItem compoundItem) ||
                            !string.IsNullOrEmpty(compoundItem.PrimaryComponent.Product.Description))
                        {
                            var lineItem = new LineItem(i + 1, orderItems[i], discountsItems);
                            // A null ExtendedFields means the LineItem constructor caught an
                            // exception, so the partial line is dropped.
                            if (lineItem.ExtendedFields != null)
                            {
                                LineItem.Add(lineItem);
                            }
                        }
                    }
                }
            }
        }

        [JsonProperty("lineItem")]
        public List<LineItem> LineItem { get; set; }
    }
}
