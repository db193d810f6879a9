/*
 * Builds the "gtins" request payload, with one Data entry per ordered product carrying fiscal tags
 * generated from its GTIN, an optional marking code and a volume. The main ExternalDataRequest
 * constructor merges bottle beer, draught beer and water lists, then adds leftover GTIN items not
 * already covered by them. The five-argument overload runs that constructor first and then
 * replaces entries for products poured from taps. Comparing Data entries, and the tap overload,
 * parse product ids as GUIDs, so those ids must be GUID strings.
 */
namespace ObriRel.MarkingExternalOperation.Models.DTOs.ExternalOperations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DTOs;
    using BottleBeer;
    using DraftBeer;
    using MarkingWater;
    using TapKegBeer;
    using Newtonsoft.Json;

    public class Data
    {
        /// <summary>
        /// Cis is the marking code; entries built below leave it null for bottle beer and water and
        /// set Volume to 1 for them, while draught beer takes the dish or tap volume.
        /// </summary>
        public Data(string productId, TagsInfo ficscalTags, string cis, decimal? volume)
        {
            ProductId = productId;
            FicscalTags = ficscalTags;
            Cis = cis;
            Volume = volume;
        }

        [JsonProperty("fiscalTags")]
        public TagsInfo FicscalTags { get; set; }

        [JsonProperty("cis")]
        public string Cis { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("volume")]
        public decimal? Volume { get; set; }

        public override bool Equals(object obj)
        {
            var data = obj as Data;
            if (data is null)
            {
                return false;
            }

            // Entries are equal when their product ids name the same GUID, so ids differing only
            // in letter case match; Guid.Parse throws if either id is not a GUID.
            return Guid.Parse(data.ProductId).Equals(Guid.Parse(ProductId));
        }

        public override int GetHashCode()
        {
            return (ProductId != null ? ProductId.GetHashCode() : 0) * 397;
        }
    }

    /// <summary>
    /// Из заказаной продкуции с/без марикровкой Честного Знака формирует объект выполнения отправки кодов амқровок
    /// </summary>
    public class ExternalDataRequest
    {
        public ExternalDataRequest() {}

        public ExternalDataRequest(List<BottleBeerResponse> bottleBeerResponse,
            List<DraftBeerResponse> draftBeerResponse,
            List<MarkingWaterProduct> markingWaterProducts,
            List<BottleBeerResponse> itemsWithGtin)
        {
            var data = new List<Data>();
            if (bottleBeerResponse.Any())
            {
                // Bottle beer without a GTIN is dropped, and each kept item counts as one unit
                // with no marking code.
                data.AddRange(
                    bottleBeerResponse
                        .Where(b => !string.IsNullOrEmpty(b.Gtin))
                        .Select(b =>
                            new Data(b.Id.ToString(),
                                TagsInfo.GenerateTagsForProduct(b.Gtin, MarkingProductType.BottleBeer),
                                null,
                                1)));
            }

            if (draftBeerResponse.Any())
            {
                // Only the first tap of each dish is read, and its keg supplies both the GTIN and
                // the marking code; a dish with no taps, or whose first keg lacks a GTIN, is
                // skipped.
                data.AddRange(
                    draftBeerResponse
                        .Where(d => !string.IsNullOrEmpty(d.Taps.FirstOrDefault()?.Keg.Gtin))
                        .Select(d =>
                            new Data(d.Dish.Id.ToString(),
                                TagsInfo.GenerateTagsForProduct(d.Taps.FirstOrDefault().Keg.Gtin, MarkingProductType.DraftBeer),
                                d.Taps.FirstOrDefault().Keg.Cis,
                                d.Dish.Volume)));
            }

            if (markingWaterProducts.Any())
            {
                // Water products are added without a GTIN check, unlike the other lists.
                data.AddRange(markingWaterProducts.Select(w =>
                    new Data(w.ProductId,
                        TagsInfo.GenerateTagsForProduct(w.Gtin, MarkingProductType.Water),
                        null,
                        1)));
            }

            if (itemsWithGtin.Any())
            {
                // These id sequences are lazy and are re-enumerated for each candidate in the
                // filter below; they include every input item, even those skipped above for
                // lacking a GTIN.
                var bottleBeerIds = bottleBeerResponse.Select(b => b.Id);
                var draftBeerIds = draftBeerResponse.Select(b => b.Dish.Id);
                var markingWaterProductsIds = markingWaterProducts.Select(b => b.ProductId);
                
                // An item joins only when it has a GTIN and its id is in none of the three lists;
                // for example, an id already sent as water (compared as a string) is not sent
                // again as bottle beer.
                data.AddRange(
                    itemsWithGtin.Where(b => 
                                !string.IsNullOrEmpty(b.Gtin) &&
                                !bottleBeerIds.Contains(b.Id) &&
                                !draftBeerIds.Contains(b.Id) &&
                                !markingWaterProductsIds.Contains(b.Id.ToString()))
                        .Select(b =>
                            new Data(b.Id.ToString(),
                                TagsInfo.GenerateTagsForProduct(b.Gtin, MarkingProductType.BottleBeer),
                                null,
                                1)));
            }
            // Data is assigned only here, so it is an empty list when every input list is empty.
            Data = data;
        }

        /// <summary>
        /// As above; then each tap of the till's alcohol storage (with a GTIN) stands for its product
        /// as draught beer, in place of the entries listed for that product before.
        /// </summary>
        public ExternalDataRequest(List<BottleBeerResponse> bottleBeerResponse,
            List<DraftBeerResponse> draftBeerResponse,
            List<MarkingWaterProduct> markingWaterProducts,
            List<BottleBeerResponse> itemsWithGtin,
            List<TapKegEntityItem> tapKegOverrideItems)
            : this(bottleBeerResponse, draftBeerResponse, markingWaterProducts, itemsWithGtin)
        {
            // Taps without a GTIN are ignored, so they neither replace nor add entries.
            var taps = tapKegOverrideItems.Where(t => !string.IsNullOrEmpty(t.Gtin)).ToList();
            var tapProductIds = taps.Select(t => t.ProductId).ToList();
            // Existing entries for a tap's product are removed, and one draught beer entry per tap
            // is appended with the tap's commodity mark and volume; two taps of one product give
            // two entries, which DuplicateProductIds then reports.
            Data = Data.Where(d => !tapProductIds.Contains(Guid.Parse(d.ProductId)))
                .Concat(taps.Select(t =>
                    new Data(t.ProductId.ToString(),
                        TagsInfo.GenerateTagsForProduct(t.Gtin, MarkingProductType.DraftBeer),
                        t.CommodityMark,
                        t.Volume)))
                .ToList();
        }

        /// <summary>
        /// Product ids listed more than once.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> DuplicateProductIds => Data
            .GroupBy(d => d.ProductId, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key);

        /// <summary>
        /// Fixed discriminator serialised as "type" beside the data list.
        /// </summary>
        [JsonProperty("type")]
        public string Type => "gtins";

        /// <summary>
        /// The property is settable so the tap overload can replace the list built by the main
        /// constructor; it stays null after the parameterless constructor until assigned.
        /// </summary>
        [JsonProperty("data")]
        public IEnumerable<Data> Data { get; set; }
    }
}
