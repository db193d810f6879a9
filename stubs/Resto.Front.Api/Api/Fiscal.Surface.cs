// Stand-in for the front program's plugin API: the fiscal data the cheque task processors read and
// change, print documents, kitchen order items, reserves, licensing (called members only).
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Data.Device.Tasks
{
    public partial class ChequeTask
    {
        public Guid OrderId { get; set; }
        public bool IsRefund { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
    }

    [Serializable] public class BillTask : ChequeTask { }

    public partial class ChequeSale
    {
        public ChequeSale() { }
        public ChequeSale(string name, string code, decimal? price, decimal amount, string guestName, int? section, decimal? vat,
            decimal discountSum, decimal increaseSum, decimal sum, int? taxId, int? transferType)
        {
            Name = name; Code = code; Price = price; Amount = amount; GuestName = guestName; Section = section; Vat = vat;
            DiscountSum = discountSum; IncreaseSum = increaseSum; Sum = sum; TaxId = taxId; TransferType = transferType;
        }
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal? Price { get; set; }
        public decimal Amount { get; set; }
        public string GuestName { get; set; }
        public int? Section { get; set; }
        public decimal? Vat { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal IncreaseSum { get; set; }
        public decimal Sum { get; set; }
        public int? TaxId { get; set; }
        public int? TransferType { get; set; }
        public Ffd12ChequeSaleData Ffd12 { get; set; }
        public string ItemCategory { get; set; }
        public string Comment { get; set; }
        public string Contractor { get; set; }
        public decimal? Discount { get; set; }
        public decimal? Increase { get; set; }
        public string CommodityMark { get; set; }
        public string CommodityCode { get; set; }
        public Guid ProductId { get; set; }
        public string TaricCode { get; set; }
        public string GtinCode { get; set; }
        public bool? IsTaxable { get; set; }
        public object UkraineChequeSaleData { get; set; }
    }

    public partial class Ffd12ChequeSaleData
    {
        public Ffd12ChequeSaleData() { }
        public Ffd12ChequeSaleData(string markingCode, int? status, bool? isFractionalAmount, int? amountNumerator, int? amountDenominator, int measureUnit)
        {
            MarkingCode = markingCode; Status = status; IsFractionalAmount = isFractionalAmount; AmountNumerator = amountNumerator; AmountDenominator = amountDenominator; MeasureUnit = measureUnit;
        }
        public string MarkingCode { get; set; }
        public int? Status { get; set; }
        public bool? IsFractionalAmount { get; set; }
        public int? AmountNumerator { get; set; }
        public int? AmountDenominator { get; set; }
        public int MeasureUnit { get; set; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    /// <summary>A document in the front's print markup.</summary>
    [Serializable]
    public class Document
    {
        public XElement Markup { get; set; }
        public static explicit operator Document(XElement markup) => new Document { Markup = markup };
    }

    public interface IPrinterQueueRef { }
}

namespace Resto.Front.Api.Data.Device
{
    public partial class BeforeDoCheckActionResult
    {
        public List<Tasks.ChequeSale> Sales { get; set; }
        public List<Print.Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public partial class ShortenedChequeExtensions { public XElement BeforeCheque { get; set; } }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial class ProductAndSize
    {
        public IProduct Product { get; set; }
        public IProductSize ProductSize { get; set; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum ReserveStatus { New, Started, Closed, Cancelled }
    public partial interface IReserve { ReserveStatus Status { get; } }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public partial interface IKitchenOrderModifierItem { IProduct Product { get; } bool IsSeparate { get; } bool Deleted { get; } }
    public partial interface IKitchenOrderProductItem { IProduct Product { get; } }
    public partial interface IKitchenOrderCompoundItemComponent { IProduct Product { get; } IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; } }
    public partial interface IKitchenOrderCompoundItem { IKitchenOrderCompoundItemComponent PrimaryComponent { get; } }
}

namespace Resto.Front.Api.Licensing
{
    public interface ILicensingService
    {
        /// <summary>Takes a licence slot of the module for this id; disposing it gives the slot back.</summary>
        IDisposable AcquireSlot(int moduleId, Guid slotId);
    }
}
