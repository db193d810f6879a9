using System;
using System.Collections.Generic;
using Get.KioskData.Enums;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Фискальные данные, отдаваемые эквайрингом.
    /// </summary>
    public class ExternalFiscalData
    {
        [JsonProperty("fiscalTags", Required = Required.Default)]
        public ExternalFiscalTagsInfo FicscalTags { get; set; }

        [JsonProperty("cis", Required = Required.Default)]
        public string Cis { get; set; }

        [JsonProperty("productId", Required = Required.Default)]
        public string ProductId { get; set; }

        [JsonProperty("volume", Required = Required.Default)]
        public decimal? Volume { get; set; }
        
        [JsonProperty("draftBeerSourceType", Required = Required.Default)]
        public DraftBeerSourceType? DraftBeerSourceType { get; set; }
        
        /// <summary>
        /// DraftBeerSourceType is not a constructor argument and stays null until set separately.
        /// </summary>
        public ExternalFiscalData(string productId, ExternalFiscalTagsInfo ficscalTags, string cis, decimal? volume)
        {
            this.ProductId = productId;
            this.FicscalTags = ficscalTags;
            this.Cis = cis;
            this.Volume = volume;
        }
        
        public override bool Equals(object obj)
        {
            // Equality depends only on ProductId, parsed as a Guid on both sides. Different
            // spellings of one Guid are therefore equal, and the tags, Cis and Volume are ignored.
            // A null or non-Guid ProductId is compared as a plain string.
            if (!(obj is ExternalFiscalData externalFiscalData))
                return false;

            return Guid.TryParse(externalFiscalData.ProductId, out var otherId) && Guid.TryParse(ProductId, out var id)
                ? otherId.Equals(id)
                : string.Equals(externalFiscalData.ProductId, ProductId);
        }

        public override int GetHashCode()
        {
            // The hash uses the ProductId parsed as a Guid, else the ProductId string, and is 0 when it is null.
            return (Guid.TryParse(this.ProductId, out var id) ? id.GetHashCode() : this.ProductId != null ? this.ProductId.GetHashCode() : 0) * 397;
        }
    }

    /// <summary>
    /// Информация по фискализации из эквайринга (теги).
    /// </summary>
    public class ExternalFiscalTagsInfo
    {
        /// <summary>КМ</summary>
        public KeyValuePair<int, string> Gtin { get; set; }
        
        /// <summary>Единица измерения предмета оплаты.</summary>
        public KeyValuePair<int, string> Unit { get; set; }
        
        /// <summary>Статус маркируемого товара*/</summary>
        public KeyValuePair<int, string> ProductStatus { get; set; }
        
        /// <summary>ФОИВ, предоставившего сведения.</summary>
        public KeyValuePair<int, string> FoivId { get; set; }
        
        /// <summary>Реквизиты основания проверочной закупки.</summary>
        public KeyValuePair<int, string> FoundationDocumentData { get; set; }
        
        /// <summary>Номер основания проверочной закупки.</summary>
        public KeyValuePair<int, string> FoundationDocumentDocumentNumber { get; set; }
        
        /// <summary>Серийный номер маркируемого товара.</summary>
        public KeyValuePair<int, string> IndustrialProps { get; set; }
        
        /// <summary>Признак маркируемого товара */</summary>
        public KeyValuePair<int, string> SignOfTheSubjectOfCalculation { get; set; }
    }
}
