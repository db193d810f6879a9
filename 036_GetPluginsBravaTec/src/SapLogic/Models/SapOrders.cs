namespace Get.Plugins.BravaTec.SapLogic.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    /// <summary>
    /// Batch of sales records sent together.
    /// </summary>
    public class SapOrders
    {
        public SapOrders(List<SapOrder> sales)
        {
            this.Sales = sales;
        }

        [JsonProperty("sales")]
        public List<SapOrder> Sales { get; set; }

        /// <summary>
        /// Two batches count as equal when they share at least one transaction number, compared
        /// without case.
        /// </summary>
        public override bool Equals(object obj)
        {
            var s = obj as SapOrders;
            if (s == null)
            {
                return false;
            }

            return this.Sales.Any(
                sale => s.Sales.Any(o => string.Equals(o.TransactionNumber, sale.TransactionNumber, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Built from every transaction number in order, so batches that are equal by shared number
        /// can still have different hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                foreach (var sapOrder in Sales)
                {
                    hash = (hash * 31) + (sapOrder.TransactionNumber?.ToLowerInvariant().GetHashCode() ?? 0);
                }

                return hash;
            }
        }
    }
}
