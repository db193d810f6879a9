/*
 * Holds the QR creation and payment status responses kept for one order.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Responses;

namespace ObriRel.AlfaSBP.Models;

public class OrderExternalData
{
    public CreateQrCodeResponse CreateQrCodeResponse { get; set; }
    public QrPaymentStatusResponse QrPaymentStatusResponse { get; set; }
}
