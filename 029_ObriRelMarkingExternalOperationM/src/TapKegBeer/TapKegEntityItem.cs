namespace ObriRel.MarkingExternalOperation.Models.DTOs.TapKegBeer
{
    using System;

    /// <summary>
    /// A tap of the till's alcohol marking storage: the product poured, the keg's mark and its GTIN.
    /// </summary>
    public class TapKegEntityItem
    {
        public Guid Id { get; set; }

        public Guid ProductId { get; set; }

        public string CommodityMark { get; set; }

        public string Gtin { get; set; }

        public decimal Volume { get; set; }
    }
}
