/*
 * Data types exchanged with kiosk clients and kept in the payment caches, serialized with
 * Newtonsoft.Json under the lowercase names given in JsonProperty. KioskOrderCache is the
 * per-order entry read by the payment processor: its KioskRefundData carries the refund code, user
 * session and card transaction values, and its Tid identifies the kiosk terminal that took the
 * order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.iiko
{
    public class KioskPaymentInfo
    {
        public Dictionary<string, object> TransactionData { get; set; }
        public string SSTCode { get; set; }
        public string ReceiptDeliveryMethod { get; set; }
        public string GuestId { get; set; }
    }

    public class KioskOrderCache
    {
        [JsonProperty("kioskRefundData")]
        public KioskRefundData KioskRefundData { get; set; }

        [JsonProperty("isWithoutKioskPayment")]
        public bool IsWithoutKioskPayment { get; set; }

        [JsonProperty("notifyForRefund")]
        public bool NotifyForRefund { get; set; }

        /// <summary>
        /// The JSON name differs from the property name, so stored data must use
        /// "needRecreateOrder" for this flag to load.
        /// </summary>
        [JsonProperty("needRecreateOrder")]
        public bool IsNeedRecreateOrder { get; set; }

        /// <summary>
        /// Compared with each connected client's terminal id to pick which kiosk receives a refund
        /// notification.
        /// </summary>
        [JsonProperty("tid")]
        public Guid Tid { get; set; }
    }

    public class KioskRefundNotificationData
    {
        public KioskRefundNotificationData(string code, string userSession)
        {
            Code = code;
            UserSession = userSession;
        }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("userSession")]
        public string UserSession { get; set; }
    }

    public class KioskRefundData
    {
        [JsonProperty("payments")]
        public Dictionary<string, int> Payments { get; set; }

        /// <summary>
        /// Positions and TransactionData start empty, so a new object, or JSON lacking them, gives
        /// empty collections; Payments has no initializer and stays null in that case.
        /// </summary>
        [JsonProperty("positions")]
        public List<string> Positions { get; set; } = new List<string>();

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("transactionData")]
        public Dictionary<string, object> TransactionData { get; set; } =new Dictionary<string, object>();

        [JsonProperty("userSession")]
        public string UserSession { get; set; }
    }

    public class KioskOrderPaymentsData
    {
        [JsonProperty("orderNumber")]
        public int OrderNumber { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        [JsonProperty("paymentInfo")]
        public string PaymentInfo { get; set; }

        [JsonProperty("paymentId")]
        public Guid PaymentId { get; set; }
    }
}
