/*
 * Writes a QR payment status request as an '&'-joined form body of key=value pairs in the listed
 * order. Pairs with null or empty values are dropped, and each value is escaped with
 * Uri.EscapeDataString.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.AlfaSBP.ApiClient.FormBuilders
{
    /// <summary>
    /// QrPaymentStatus request form builder
    /// </summary>
    public class QrPaymentStatusFormBuilder : IRequestFormBuilder<QrPaymentStatusRequest>
    {
        public string Build(QrPaymentStatusRequest request)
        {
            var pairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("TermNo", request.TermNo),
                new KeyValuePair<string, string>("qrcId", request.QrcId),
                new KeyValuePair<string, string>("payrrn", request.Payrrn),
                new KeyValuePair<string, string>("messageID", request.MessageID),
                new KeyValuePair<string, string>("command", request.Command)
            };

            // A value such as a b is sent as a%20b, and if every field is empty the result is an
            // empty string.
            return string.Join("&", pairs
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => $"{p.Key}={System.Uri.EscapeDataString(p.Value)}"));
        }
    }
}
