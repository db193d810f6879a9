/*
 * Models the calculation response: a Cart whose Positions echo each sent line by its externalId,
 * together with the original price, the new price and point data. ProductHelper reads these
 * positions in two ways. It subtracts new price from price to get per-item discounts, and it
 * rebuilds a cart string that carries the new prices. Price, new price, quantity and points arrive
 * as strings, so turning them into numbers is left to the code that reads them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    /// <summary>
    /// Adds only the cart to the fields it inherits from Response.
    /// </summary>
    public class CalculateLightResponse : Response
    {
        [JsonProperty("cart")]
        public Cart Cart { get; set; }
    }

    public class Cart
    {
        /// <summary>
        /// Nullable fields accept a JSON null; non-nullable ints such as PositionsCount stay 0 when
        /// the property is absent.
        /// </summary>
        [JsonProperty("id")]
        public long? Id { get; set; }
        [JsonProperty("positions")]
        public List<Position> Positions { get; set; }
        [JsonProperty("positions_count")]
        public int PositionsCount { get; set; }
        [JsonProperty("total_price")]
        public decimal TotalPrice { get; set; }
        [JsonProperty("total_points")]
        public int TotalPoints { get; set; }
        [JsonProperty("parent_id")]
        public int? ParentId { get; set; }
        [JsonProperty("upsaled")]
        public List<string> Upsaled { get; set; }
        [JsonProperty("total_discount_points_max")]
        public int TotalDiscountPointsMax { get; set; }
        [JsonProperty("extra_points")]
        public ExtraPoints ExtraPoints { get; set; }
        [JsonProperty("text_blocks")]
        public List<TextBlock> TextBlocks { get; set; }
        [JsonProperty("total_discount_points_max_for_user")]
        public int TotalDiscountPointsMaxForUser { get; set; }
    }

    public class Position
    {
        [JsonProperty("custom_attrs")]
        public List<string> CustomAttrs { get; set; }
        /// <summary>
        /// Matched against a product item's Id or a compound item's PrimaryComponent.Id, the same
        /// ids sent in the request cart.
        /// </summary>
        [JsonProperty("externalId")]
        public Guid ExternalId { get; set; }
        [JsonProperty("category")]
        public Category Category { get; set; }
        [JsonProperty("product")]
        public Product Product { get; set; }
        [JsonProperty("employee_id")]
        public int? EmployeeId { get; set; }
        [JsonProperty("discount_points_max")]
        public int DiscountPointsMax { get; set; }
        [JsonProperty("reverse_points_rate")]
        public List<string> ReversePointsRate { get; set; }
        /// <summary>
        /// May arrive with a comma as decimal separator; ProductHelper replaces commas with dots
        /// before parsing or resending.
        /// </summary>
        [JsonProperty("price")]
        public string Price { get; set; }
        [JsonProperty("expiry_info")]
        public List<ExpiryInfo> ExpiryInfo { get; set; }
        /// <summary>
        /// Price minus NewPrice is the per-position discount computed in
        /// ProductHelper.GetDiscountPositions.
        /// </summary>
        [JsonProperty("new_price")]
        public string NewPrice { get; set; }
        /// <summary>
        /// Used as the dictionary key when a cart is rebuilt from this response.
        /// </summary>
        [JsonProperty("num")]
        public int Num { get; set; }
        [JsonProperty("quantity")]
        public string Quantity { get; set; }
        [JsonProperty("points_rate")]
        public string PointsRate { get; set; }
        [JsonProperty("discount_points")]
        public int DiscountPoints { get; set; }
        [JsonProperty("points")]
        public string Points { get; set; }
        [JsonProperty("rounding_delta")]
        public decimal? RoundingDelta { get; set; }
    }
}
