/*
 * Writes a QR reversal eligibility request as an '&'-joined form body of key=value pairs in the
 * listed order. Null or empty values are skipped. trxId and trxDT pass through as the strings
 * already held by the request and get no date or number formatting here.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.AlfaSBP.ApiClient.FormBuilders
{
    /// <summary>
    /// QrReversalEligibility request form builder
    /// </summary>
    public class QrReversalEligibilityFormBuilder : IRequestFormBuilder<QrReversalEligibilityRequest>
    {
        public string Build(QrReversalEligibilityRequest request)
        {
            var pairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("TermNo", request.TermNo),
                new KeyValuePair<string, string>("qrcId", request.QrcId),
                new KeyValuePair<string, string>("payrrn", request.Payrrn),
                new KeyValuePair<string, string>("command", request.Command),
                new KeyValuePair<string, string>("trxId", request.TrxId),
                new KeyValuePair<string, string>("trxDT", request.TrxDT),
                new KeyValuePair<string, string>("messageID", request.MessageID)
            };

            // Only values go through EscapeDataString. A skipped pair leaves neither an empty key=
            // entry nor a doubled '&'.
            return string.Join("&", pairs
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => $"{p.Key}={System.Uri.EscapeDataString(p.Value)}"));
        }
    }
}
