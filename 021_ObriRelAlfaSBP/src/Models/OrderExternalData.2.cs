/*
 * Per-order record of a QR payment, stored as JSON with Newtonsoft.Json. It holds the order id, QR
 * id, success flag, SBP transaction id, creation time, amount, reversal request data and payment
 * status. OrderId, CreatedDateTime and Amount are fixed at construction, while the other
 * properties have setters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using ObriRel.AlfaSBP.ApiClient.Enums;

namespace ObriRel.AlfaSBP.Models
{
    public class OrderExternalData
    {
        /// <summary>
        /// Json.NET matches these parameters to JSON properties by name, so renaming a parameter or
        /// property can lose saved values when records are read back.
        /// </summary>
        [JsonConstructor]
        public OrderExternalData(Guid orderId, 
            string qrcId, 
            bool isSucceeded, 
            string sbpTransactionId, 
            DateTime createdDateTime, 
            long amount,
            string qrReversalRequestRq,
            QrPaymentStatus qrPaymentStatus)
        {
            OrderId = orderId;
            QrcId = qrcId;
            IsSucceeded = isSucceeded;
            SbpTransactionId = sbpTransactionId;
            CreatedDateTime = createdDateTime;
            Amount = amount;
            QrReversalRequestRq = qrReversalRequestRq;
            QrPaymentStatus = qrPaymentStatus;
        }

        public Guid OrderId { get; }
        public string QrcId { get; set; }
        public bool IsSucceeded { get; set; }
        public string SbpTransactionId { get; set; }
        public DateTime CreatedDateTime { get; }
        /// <summary>
        /// Сумма операции.
        /// Указывается в копейках. Например для 10 руб 50 копеек указывается 1050
        /// </summary>
        public long Amount { get; }
        public string QrReversalRequestRq { get; set; }

        /// <summary>
        /// The status is written as the member name, not its number. Renaming a QrPaymentStatus
        /// member therefore breaks reading records already saved, while reordering the members does
        /// not.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public QrPaymentStatus QrPaymentStatus { get; set; }
    }
}
