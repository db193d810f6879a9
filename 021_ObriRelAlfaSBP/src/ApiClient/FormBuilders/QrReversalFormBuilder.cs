/*
 * Writes a QR reversal request as an '&'-joined form body of key=value pairs in the listed order.
 * Null or empty values are omitted, and each value is escaped with Uri.EscapeDataString.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.AlfaSBP.ApiClient.FormBuilders
{
    /// <summary>
    /// QrReversal request form builder
    /// </summary>
    public class QrReversalFormBuilder : IRequestFormBuilder<QrReversalRequest>
    {
        public string Build(QrReversalRequest request)
        {
            var pairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("TermNo", request.TermNo),
                new KeyValuePair<string, string>("qrcId", request.QrcId),
                new KeyValuePair<string, string>("payrrn", request.Payrrn),
                new KeyValuePair<string, string>("messageID", request.MessageID),
                new KeyValuePair<string, string>("command", request.Command)
            };

            // Example: with TermNo T1, command QRCreversal and the rest empty, the result is
            // TermNo=T1&command=QRCreversal.
            return string.Join("&", pairs
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => $"{p.Key}={System.Uri.EscapeDataString(p.Value)}"));
        }
    }
}
