namespace ObriRel.MarkingExternalOperation.Models.DTOs
{
    using System.Collections.Generic;

    /// <summary>
    /// Fiscal tags of a marked product, tag number and value, as the kiosk plugin reads them.
    /// </summary>
    public class TagsInfo
    {
        public KeyValuePair<int, string> Gtin { get; set; }

        public KeyValuePair<int, string> Unit { get; set; }

        public KeyValuePair<int, string> ProductStatus { get; set; }

        public KeyValuePair<int, string> FoivId { get; set; }

        public KeyValuePair<int, string> FoundationDocumentData { get; set; }

        public KeyValuePair<int, string> FoundationDocumentDocumentNumber { get; set; }

        public KeyValuePair<int, string> IndustrialProps { get; set; }

        public KeyValuePair<int, string> SignOfTheSubjectOfCalculation { get; set; }

        /// <summary>
        /// The GTIN (tag 1162) and the measure of quantity (tag 2108): litres (41) for draught
        /// products, pieces (0) for the others.
        /// </summary>
        public static TagsInfo GenerateTagsForProduct(string gtin, MarkingProductType productType)
        {
            return new TagsInfo
            {
                Gtin = new KeyValuePair<int, string>(1162, gtin),
                Unit = new KeyValuePair<int, string>(2108, productType == MarkingProductType.DraftBeer ? "41" : "0")
            };
        }
    }
}
