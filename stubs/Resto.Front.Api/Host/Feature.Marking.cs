// Stand-in host (see README, stubs): a product's barcodes and its goods-nomenclature code (marking),
// read from the host data ("Barcodes": [...], "Marking": {"OuterEanCode": ..., "IsMarked": ...}).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public List<string> Barcodes { get; set; }
        public ProductMarking Marking { get; set; }
        private IReadOnlyList<IBarcodeContainer> BarcodeList => Barcodes?.Select(b => (IBarcodeContainer)new BarcodeContainer { Barcode = b }).ToList();
    }

    [Serializable]
    public class BarcodeContainer : IBarcodeContainer
    {
        public string Barcode { get; set; }
    }

    [Serializable]
    public class ProductMarking : IOuterEconomicActivityNomenclatureCode
    {
        public string OuterEanCode { get; set; }
        public bool IsMarked { get; set; }
        public bool AllowSkipMarkScan { get; set; }
    }
}
