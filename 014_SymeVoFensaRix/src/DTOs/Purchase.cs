/*
 * Builds the write-off and purchase request bodies for a Resto order, and reads the matching
 * replies. WriteOffRequest copies the order's identity and sums and turns each non-deleted order
 * line into an Item. PurchaseRequest runs that same construction and then adds the date and bonus
 * fields. WriteOffResponse keeps its balances as strings and parses them only when read, while
 * PurchaseResponse receives decimals directly. FensaRixPlugin.TerminalsGroup must be assigned
 * before either request is built, because both constructors dereference it.
 */
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SymeVo.FensaRix.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Write-off request structure. </summary>
    class WriteOffRequest
    {
        public WriteOffRequest(IOrder order, int clientId,decimal writeOffBonus)
        {
            // Dereferences the static terminal group, so a null group throws
            // NullReferenceException here.
            OrganizationId = FensaRixPlugin.TerminalsGroup.Id.ToString();
            ClientId = clientId;
            // ParentOrderId and OrderId both get the same order id.
            ParentOrderId = order.Id.ToString();
            OrderId = order.Id.ToString();
            OrderNumber = order.Number;
            OrderSum = Math.Round(order.FullSum, 2);

            // The bonus being written off is subtracted before rounding. For example, ResultSum
            // 1000.456 with a bonus of 100 gives 900.456, which becomes 900.46. Math.Round uses
            // midpoint-to-even by default, so 900.465 also becomes 900.46.
            OrderSumWithDiscount = Math.Round(order.ResultSum - writeOffBonus, 2);
            
            Items = new List<Item>(GetItems(order));
        }

        /// <summary> Lists items, related to order. </summary>
        /// <param name = "order">Resto order structure.</param>
        private List<Item> GetItems(IOrder order)
        {
            // Passed on to each Item constructor.
            var appliedDiscounts = order.AppliedDiscounts; 

            var result = new List<Item>();
            // Deleted lines are dropped before type dispatch, so they never reach the request.
            foreach (var item in order.Items.Where(x => !x.Deleted))
            {
                // Dispatches on the runtime interface. If an item matched more than one case, the
                // first case listed would win.
                switch (item)
                {
                    case IOrderProductItem productItem:
                        result.Add(new Item(productItem, appliedDiscounts));
                        continue;
                    case IOrderCompoundItem compoundItem:
                        result.Add(new Item(compoundItem, appliedDiscounts));
                        continue;
                    case IOrderServiceItem serviceOrderItem:
                        result.Add(new Item(serviceOrderItem, appliedDiscounts));
                        continue;
                    // Unrecognised item types are only logged, so Items can hold fewer entries
                    // than the order's non-deleted lines.
                    default:
                        PluginContext.Log.Warn($"Unsupported item ({item.Id}) type '{item.GetType()}'");
                        continue;
                }
            }

            return result;
        }
        [JsonProperty("OrganizationId")]
        public string OrganizationId;

        [JsonProperty("ClientId")]
        public int ClientId;

        [JsonProperty("ParentOrderId")]
        public string ParentOrderId;

        [JsonProperty("OrderId")]
        public string OrderId;

        [JsonProperty("OrderNumber")]
        public int OrderNumber;

        [JsonProperty("OrderSum")]
        public decimal OrderSum;

        [JsonProperty("OrderSumWithDiscount")]
        public decimal OrderSumWithDiscount;

        /// <summary>
        /// The item list is serialized under the JSON name "Order".
        /// </summary>
        [JsonProperty("Order")]
        public List<Item> Items;
    }

    /// <summary>
    /// Purchase body: the write-off fields plus the order date and the bonus and deposit amounts.
    /// </summary>
    class PurchaseRequest : WriteOffRequest
    {
        [JsonProperty("OrderDate")]
        public string OrderDate;

        [JsonProperty("DepositClientId")]
        public int DepositClientId;
        [JsonProperty("BonusWriteOff")]
        public decimal BonusWriteOff;
        [JsonProperty("DepositWriteOff")]
        public decimal DepositWriteOff;
        /// <summary>
        /// The base constructor runs first, so OrderSumWithDiscount already has the bonus
        /// subtracted, and BonusWriteOff repeats that same bonus.
        /// </summary>
        public PurchaseRequest(IOrder order, int clientId, decimal writeOffBonus) : base(order, clientId, writeOffBonus)
        {
            // ToShortDateString follows the current thread culture, so the date format depends on
            // the machine's settings.
            OrderDate = order.OpenTime.ToShortDateString();
            DepositClientId = clientId;
            BonusWriteOff = writeOffBonus;
            // No deposit is written off by this request.
            DepositWriteOff = 0;
        }
    }

    /// <summary> Response structure from the plagin. </summary>
    class WriteOffResponse : Response
    {
        // Client bonus balance.
        [JsonProperty("BonusBalance")]
        public string BonusBalanceStr;
      
        [JsonProperty("MaxBonus")]
        public string MaxBonusStr;

        /// <summary>
        /// Parsed on every read rather than once at deserialization.
        /// </summary>
        [JsonIgnore]
        public decimal BonusBalance
        {
            get
            {
                // A null or unparsable string throws FormatException. With NumberStyles.Any and
                // the invariant culture, "1,234.50" reads as 1234.50.
                if (!decimal.TryParse(BonusBalanceStr, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
                    throw new FormatException("Error convert to decimal");

                return result;

            }
        }
        [JsonIgnore]
        public decimal MaxBonus
        {
            get
            {
                // Uses the same parsing rules as BonusBalance, and throws the same way on null or
                // bad text.
                if (!decimal.TryParse(MaxBonusStr, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
                    throw new FormatException("Error convert to decimal");

                return result;
            }
        }
    }


    /// <summary> Response structure from the plagin. </summary>
    class PurchaseResponse : Response
    {
        // Bonus added.
        [JsonProperty("BonusAdd")]
        public decimal BonusAdd;

        // Client bonus balance.
        [JsonProperty("BonusBalance")]
        public decimal BonusBalance;
  
        [JsonProperty("DepositeAdd")]
        public decimal DepositeAdd;

        [JsonProperty("DepositeBalance")]
        public decimal DepositeBalance;
    }
}
