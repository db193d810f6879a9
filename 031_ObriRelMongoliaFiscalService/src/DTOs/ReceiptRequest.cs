/*
 * Builds the full fiscal request for an order. Header fields come from settings and the order,
 * with one payment per order payment. Each non-empty tax-type group returned by the filter becomes
 * one receipt, holding only the cached product entries of its own tax type. The request's VAT is
 * the sum over its receipts.
 */
using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;
using System.Collections.Generic;
using ObriRel.MongoliaFiscalService.Models;
using Resto.Front.Api.Data.Patterns;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Mappers;
using ObriRel.MongoliaFiscalService.Properties;

namespace ObriRel.MongoliaFiscalService.DTOs;

public class ReceiptRequest
{
    public ReceiptRequest() { }

    public ReceiptRequest(IOrder order, ReceiptProductsCache receiptProductsCache, IOrderItemsFilter filter)
    {
        var settings = Settings.Default;

        BillIdSuffix = order.Number.ToString();
        Payments = order.Payments.Select(p => new Payment(p)).ToList();
        BranchNo = settings.BranchNo;
        // Whole units only, so a ResultSum of 1500.75 gives 1500.
        TotalAmount = (int)order.ResultSum;
        TotalCityTax = 0;
        DistrictCode = settings.DistrictCode;
        MerchantTin = settings.MerchantTin;
        PosNo = settings.PosNo;
        Receipts = new List<Receipt>();

        // Receipts are added in the order the filter returns the groups.
        foreach (var group in filter.GetVatType(order))
        {
            AddReceipt(group, group.TaxType, receiptProductsCache);
        }

        // The request's VAT is the VAT of all its receipts.
        TotalVAT = Receipts.Sum(r => r.TotalVAT);
    }

    private void AddReceipt(OrderItemsGroup group, Enums.TaxType taxType, ReceiptProductsCache receiptProductsCache)
    {
        // Skipping empty groups keeps receipts with no items out of the request.
        if (!group.Any()) return;

        // Cached tax types are strings matched against the enum name, such as "VAT_ABLE".
        var productCacheItems = receiptProductsCache.ProductCacheItems
            .Where(i => i.TaxType == taxType.ToString())
            .ToList();

        Receipts.Add(new Receipt(taxType, productCacheItems, group.Products, group.Compounds));
    }

    public string BranchNo { get; set; }
    public int TotalAmount { get; set; }
    public decimal? TotalVAT { get; set; }
    public int TotalCityTax { get; set; }
    public string DistrictCode { get; set; }
    public string MerchantTin { get; set; }
    public string PosNo { get; set; }
    public object CustomerTin { get; set; }
    public string ConsumerNo { get; set; }
    public string Type { get; set; }
    public object InactiveId { get; set; }
    public object ReportMonth { get; set; }
    public string BillIdSuffix { get; set; }
    public List<Receipt> Receipts { get; set; }
    public List<Payment> Payments { get; set; }
}
