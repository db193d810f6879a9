/*
 * Models the discount block of an order: an optional card plus a list of discounts. Each Discount
 * constructor fills the fields for one of two discount sources and nulls the rest. Null members of
 * Discount are dropped when serialized, so the constructor chosen decides the JSON shape.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class DiscountsInfo
    {

        [JsonProperty("card")]
        public Card Card { get; set; }
        [JsonProperty("discounts")]
        public List<Discount> Discounts { get; set; }

        public DiscountsInfo()
        {

        }

        /// <summary>
        /// Wraps the card track in a new Card. The discounts list is stored by reference, so later
        /// changes the caller makes to it show up here.
        /// </summary>
        public DiscountsInfo(string cardTrack, List<Discount> discounts)
        {
            Card = new Card(cardTrack);
            Discounts = discounts;
        }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Discount
    {
        [JsonProperty("programId")]
        public Guid? ProgramId { get; set; }
        [JsonProperty("programName")]
        public string? ProgramName { get; set; }
        [JsonProperty("discountTypeId")]
        public Guid? DiscountTypeId { get; set; }
        [JsonProperty("sum")]
        public decimal? Sum { get; set; }
        [JsonProperty("selectivePositions")]
        public List<Guid>? SelectivePositions { get; set; }
        [JsonProperty("discountItems")]
        public List<OrderItem>? DiscountItems { get; set; }
        [JsonProperty("type")]
        public string? Type { get; set; }

        public Discount()
        {

        }

        /// <summary>
        /// Builds a program-based discount from a program id, name and items, and gives it one
        /// fixed Type string. Sum, DiscountTypeId and SelectivePositions are nulled, so they are
        /// omitted.
        /// </summary>
        public Discount(Guid programId, string programName, List<OrderItem>? discountItems)
        {
            ProgramId = programId;
            ProgramName = programName;
            DiscountItems = discountItems;
            SelectivePositions = null;
            Sum = null;
            DiscountTypeId = null;
            Type = "iikoCard";
        }

        /// <summary>
        /// Builds a discount from a type id and a sum, optionally limited to the listed position
        /// ids. The program fields are nulled and Type gets the other fixed string.
        /// </summary>
        public Discount(Guid discountTypeId, decimal sum, List<Guid>? selectivePositions)
        {
            ProgramId = null;
            ProgramName = null;
            DiscountItems = null;
            SelectivePositions = selectivePositions;
            Sum = sum;
            DiscountTypeId = discountTypeId;
            Type = "RMS";
        }
    }
}
