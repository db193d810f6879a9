/*
 * Turns a QR code creation request into a form body of key=value pairs joined by '&'. Fields keep
 * the order of the list below, and null or empty values are left out. Each value is escaped with
 * Uri.EscapeDataString, while keys are written as they are.
 */
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObriRel.AlfaSBP.ApiClient.FormBuilders
{
    /// <summary>
    /// QrCode request form builder
    /// </summary>
    public sealed class QrCodeFormBuilder : IRequestFormBuilder<CreateQrCodeRequest>
    {
        public string Build(CreateQrCodeRequest request)
        {
            // amount is formatted with the invariant culture, so 150.5 is sent as 150.5 whatever
            // the machine's culture.
            var pairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("TermNo", request.TermNo),
                new KeyValuePair<string, string>("qrTtl", request.QrTtl),
                new KeyValuePair<string, string>("amount",
                    request.Amount.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("OrderNumber", request.OrderNumber),
                new KeyValuePair<string, string>("command", request.Command),
                new KeyValuePair<string, string>("currency", request.Currency),
                new KeyValuePair<string, string>("qrcType", request.QrcType)
            };

            // With TermNo T1, Amount 10 and every other field null, the result is
            // TermNo=T1&amount=10.
            return string.Join("&", pairs
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => $"{p.Key}={System.Uri.EscapeDataString(p.Value)}"));
        }
    }
}
