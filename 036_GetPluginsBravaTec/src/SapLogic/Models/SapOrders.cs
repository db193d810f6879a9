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
        /// Two batches count as equal when they hold the same set of transaction numbers, compared
        /// without case.
        /// </summary>
        public override bool Equals(object obj)
        {
            var s = obj as SapOrders;
            if (s == null)
            {
                return false;
            }

            var numbers = new HashSet<string>(this.Sales.Select(o => o.TransactionNumber), StringComparer.InvariantCultureIgnoreCase);
            return numbers.SetEquals(s.Sales.Select(o => o.TransactionNumber));
        }

        /// <summary>
        /// Built from the distinct transaction numbers without regard to order or case, so equal
        /// batches have equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                foreach (var number in new HashSet<string>(Sales.Select(o => o.TransactionNumber), StringComparer.InvariantCultureIgnoreCase))
                {
                    hash += number == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(number);
                }

                return hash;
            }
        }
    }
}
