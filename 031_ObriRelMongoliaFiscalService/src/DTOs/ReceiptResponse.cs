/*
 * The shape of the fiscal service's answer to a sent receipt. The mapper copies its Id and Date
 * into the cache entry. Nullable checks are off here.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace ObriRel.MongoliaFiscalService.DTOs;

public class ReceiptResponse
{
    public string Id { get; set; }
    public string Version { get; set; }
    public int PosId { get; set; }
    public string Status { get; set; }
    public string QrData { get; set; }
    public string Lottery { get; set; }
    public string Date { get; set; }
    public string Message { get; set; }
    public bool Easy { get; set; }
    public List<Receipt> Receipts { get; set; }
}
