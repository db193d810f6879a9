/*
 * Request body for creating a bar order in 1C, with one Product per order line; JSON names are set
 * per property and mix their case. Both classes override equality by value, so separately built
 * requests are equal when their compared fields match and their items match in order.
 * TransactionId, IsEdit and OrderNumber are left out of equality and hashing, so requests that
 * differ only there count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SymeVo.Plugin.Talbetia.ApiClient.Models
{
    public class IikoBarCreateOrderReq
    {
        [JsonProperty("club_id")]
        public string ClubId { get; set; }

        [JsonProperty("counterparty_id")]
        public string CounterpartyId { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("transaction_id")]
        public double TransactionId { get; set; }

        [JsonProperty("order_externalNumber")]
        public string OrderExternalNumber { get; set; }

        [JsonProperty("Order_List")]
        public List<Product> OrderList { get; set; }

        /// <summary>
        /// Sent as false unless the caller sets it.
        /// </summary>
        [JsonProperty("isedit")]
        public bool IsEdit { get; set; } = false;

        [JsonProperty("TotalSum")]
        public decimal TotalSum { get; set; }

        [JsonProperty("iiko_number")]
        public string OrderNumber { get; set; }

        /// <summary>
        /// All hashed fields must be non-null or this throws; OrderList is hashed by its items, so
        /// two equal requests with different list instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                // Each field folds in as hash*23 plus the field's hash; starting from 17, a single
                // field hashing to 5 gives 17*23+5 = 396.
                int hash = 17;
                hash = hash * 23 + ClubId.GetHashCode();
                hash = hash * 23 + CounterpartyId.GetHashCode();
                hash = hash * 23 + Source.GetHashCode();
                hash = hash * 23 + OrderExternalNumber.GetHashCode();
                hash = hash * 23 + TotalSum.GetHashCode();
                // Item order matters, as it does for SequenceEqual in Equals; a null item adds 0,
                // but a null OrderList throws.
                foreach (var item in OrderList)
                    hash = hash * 23 + (item?.GetHashCode() ?? 0);
                return hash;
            }
        }
        /// <summary>
        /// Strings and TotalSum compare by value. Items compare in order through Product.Equals, so
        /// the same dishes listed in another order are not equal. OrderList must be non-null on
        /// both sides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IikoBarCreateOrderReq param)
            {
                if(param.ClubId == ClubId 
                    && param.CounterpartyId == CounterpartyId 
                    && param.Source == Source 
                    && param.OrderExternalNumber == OrderExternalNumber
                    && param.TotalSum == TotalSum
                    && param.OrderList.Count == OrderList.Count
                    && param.OrderList.SequenceEqual(OrderList))
                    return true;
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// One order line; equality and hash use all four fields, and decimal Count and Sum compare
    /// numerically, so 1.0 equals 1.00.
    /// </summary>
    public class Product
    {
        [JsonProperty("Dish_Name")]
        public string DishName { get; set; }

        [JsonProperty("Dish_ID")]
        public string DishId { get; set; }

        [JsonProperty("Count")]
        public decimal Count { get; set; }

        [JsonProperty("Sum")]
        public decimal Sum { get; set; }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                // DishName and DishId must be non-null for hashing.
                hash = hash * 23 + DishName.GetHashCode();
                hash = hash * 23 + DishId.GetHashCode();
                hash = hash * 23 + Count.GetHashCode();
                hash = hash * 23 + Sum.GetHashCode();
                return hash;
            }
        }
        public override bool Equals(object obj)
        {
            if(obj is Product param)
            {
                if (param.DishName == DishName && param.DishId == DishId && param.Count == Count && param.Sum == Sum)
                    return true;
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// Create-order reply; here Data is a string, unlike the boolean data in the close/return
    /// reply.
    /// </summary>
    public class IikoBarCreateOrderResp
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }
    }
}
