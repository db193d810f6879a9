/*
 * Maps the JSON of a light cart calculation onto a tree of classes. The response holds one Cart,
 * which lists Position entries, each with its Product, Category and expiry details, plus extra
 * points and text blocks with marketing actions. Json.NET fills every member only through its
 * JsonProperty name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Responses
{
    public class CalculateLightResponse : Response
    {
        [JsonProperty("cart")]
        public Cart Cart { get; set; }
    }

    /// <summary>
    /// Id and ParentId are nullable, so a JSON null leaves them null. A missing key leaves the
    /// non-nullable int and decimal members at 0, but Json.NET throws a JsonSerializationException
    /// if null is sent for them.
    /// </summary>
    public class Cart
    {
        [JsonProperty("id")]
        public long? Id { get; set; }

        [JsonProperty("positions")]
        public List<Position> Positions { get; set; }

        [JsonProperty("positions_count")]
        public int PositionsCount { get; set; }

        /// <summary>
        /// Read as a decimal, so a value such as 123.45 keeps its exact digits.
        /// </summary>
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

    /// <summary>
    /// Prices, quantity, points and rates stay as text exactly as received, so any arithmetic needs
    /// parsing by the caller.
    /// </summary>
    public class Position
    {
        [JsonProperty("custom_attrs")]
        public List<string> CustomAttrs { get; set; }

        /// <summary>
        /// Uses the same JSON key and Guid type as Item.ExternalId in the calculation request.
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

        [JsonProperty("price")]
        public string Price { get; set; }

        [JsonProperty("expiry_info")]
        public List<ExpiryInfo> ExpiryInfo { get; set; }

        [JsonProperty("new_price")]
        public string NewPrice { get; set; }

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

        /// <summary>
        /// Nullable, so a position without a rounding value stays null rather than 0.
        /// </summary>
        [JsonProperty("rounding_delta")]
        public decimal? RoundingDelta { get; set; }
    }

    /// <summary>
    /// PriceDelta is a decimal, so fractional price changes keep their exact precision.
    /// </summary>
    public class MarketingAction
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("price_delta")]
        public decimal PriceDelta { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class Category
    {
        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class ExpiryInfo
    {
        [JsonProperty("eligible_quantity")]
        public int EligibleQuantity { get; set; }

        [JsonProperty("eligible_points_rate")]
        public int EligiblePointsRate { get; set; }

        /// <summary>
        /// Json.NET turns the date text into a DateTime, and its Kind follows any offset given in
        /// the string.
        /// </summary>
        [JsonProperty("expire_date")]
        public DateTime ExpireDate { get; set; }

        [JsonProperty("bundle_id")]
        public int BundleId { get; set; }

        [JsonProperty("expiring_points")]
        public string ExpiringPoints { get; set; }
    }

    /// <summary>
    /// Holds an overall PointsDelta next to ActionsApplied, each of which carries its own points
    /// delta.
    /// </summary>
    public class ExtraPoints
    {
        [JsonProperty("points_delta")]
        public int PointsDelta { get; set; }

        [JsonProperty("actions_applied")]
        public List<ActionsApplied> ActionsApplied { get; set; }
    }

    public class ActionsApplied
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("points_delta")]
        public int PointsDelta { get; set; }
    }

    public class Product
    {
        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class Rewards
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("skus")]
        public string Skus { get; set; }

        [JsonProperty("quantity_limit")]
        public int QuantityLimit { get; set; }

        [JsonProperty("quantity_left")]
        public int QuantityLeft { get; set; }
    }

    /// <summary>
    /// Pairs one text value with the list of marketing actions that comes with it.
    /// </summary>
    public class TextBlock
    {
        [JsonProperty("marketing_action")]
        public List<MarketingAction> MarketingAction { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
