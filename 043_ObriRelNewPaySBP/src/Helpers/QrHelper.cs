/*
 * Builds and shows SBP QR codes. The static GetQr requests a QR for an order's remaining amount,
 * stores the reply in the order's custom data and returns the image as a base64 PNG. The tuple
 * overload reuses a stored QR when one exists, otherwise calls the static GetQr; it then shows the
 * image, polls CheckState on a client for CheckPayUrl and reports the paid sum. On URL, token or
 * timeout errors it refunds, cancels and drops the stored data for any QR it had. GetTimeZone and
 * GetHex are independent string helpers.
 */
namespace ObriRel.NewPaySBP.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using ObriRel.NewPaySBP.CustomData;
    using ObriRel.NewPaySBP.DTOs;
    using ObriRel.NewPaySBP.Exceptions;
    using ObriRel.NewPaySBP.Handlers;
    using ObriRel.NewPaySBP.Properties;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.UI;
    using ZXing;
    using ZXing.Common;

    internal class QrHelper
    {
        internal static string GetTimeZone()
        {
            // "hh\:mm" "GMT+05:00"
            var utcOffset = TimeZoneInfo.Local.BaseUtcOffset.ToString(@"hh\:mm");
            // An offset of five hours formats as 05:00 and yields GMT+05:00. BaseUtcOffset is the
            // standard offset, so daylight saving time is not reflected.
            var utcOffsetSign = utcOffset.StartsWith("-") ? string.Empty : "+";
            return $"GMT{utcOffsetSign}{utcOffset}";
        }

        /// <summary>
        /// Возвращает строковое представление хеша
        /// </summary>
        /// <param name="s">Исходная строка</param>
        /// <returns>Строковое представление хеша</returns>
        internal static string GetHex(string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            // SHA-256 produces 32 bytes, so the result is 64 hex characters, lowercased by the
            // final ToLower.
            var hash = SHA256.Create().ComputeHash(bytes);
            var result = new StringBuilder(hash.Length * 2);

            foreach (var hashByte in hash)
            {
                result.AppendFormat("{0:X2}", hashByte);
            }
            return result.ToString().ToLower();
        }

        /// <summary>
        /// Кодирует QR в строку в формате base64.
        /// </summary>
        /// <param name="qr">QR который я буду кодировать в строку base64.</param>
        /// <returns>Строка base64.</returns>
        internal static string GetQrBase64(string qr)
        {
            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
            };
            var bitmap = barcodeWriter.Write(qr);
            // Rescales the generated bitmap to a QrSize by QrSize square before it is encoded.
            bitmap = new Bitmap(bitmap, new Size(Settings.Default.QrSize, Settings.Default.QrSize));
            var bitmapBase64 = string.Empty;
            using (var m = new System.IO.MemoryStream())
            {
                // System.Drawing.Imaging.ImageFormat.Jpeg при сканировании не отображается как QR код!
                bitmap.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                // PNG bytes of the resized image; their base64 form is what the QR popup displays.
                var imageBytes = m.ToArray();

                // Convert byte[] to Base64 String
                bitmapBase64 = Convert.ToBase64String(imageBytes);
            }

            return bitmapBase64;
        }

        private void GetQr((IOrder order, IOperationService os, IViewManager vm) tuple, ApiClient newPayApiClient)
        {
            string saleToken = string.Empty, qrImageBase64 = string.Empty;
            QrResponse? qrResponse = null;
            CustomDataOrder? customDataOrder;
            try
            {
                // валидация суммы к оплате/возврату
                if (tuple.order.ResultSum < 1)
                {
                    throw new Exception($@"Сумма к оплате/возврату не может быть меньше 1.");
                }

                // A QR already stored for this order is shown again instead of a new one being
                // created.
                if (CustomDataDb.TryGet(tuple.order.Id, out customDataOrder) && !string.IsNullOrEmpty(customDataOrder.QrInfo))
                {
                    qrResponse = JsonConvert.DeserializeObject<QrResponse>(customDataOrder.QrInfo);
                    qrImageBase64 = GetQrBase64(qrResponse.QrSBP);
                }
                else
                {
                    qrImageBase64 = GetQr(tuple.order, newPayApiClient, tuple.os);
                    // After the static GetQr stores its data, the order is re-read and the stored
                    // entry is checked again. A missing entry stops the flow with an error before
                    // any popup is shown.
                    tuple.order = PluginContext.Operations.GetOrderById(tuple.order.Id);
                    if (!CustomDataDb.TryGet(tuple.order.Id, out customDataOrder) || string.IsNullOrEmpty(customDataOrder.QrInfo))
                    {
                        throw new Exception($@"Ошибка при формирования QR кода. Обратитесь в техподдержку.");
                    }

                    qrResponse = JsonConvert.DeserializeObject<QrResponse>(customDataOrder.QrInfo) ?? throw new Exception($@"Ошибка при формирования QR кода. Обратитесь в техподдержку.");
                }

                // QR & Оплата
                tuple.vm.ShowOkPopup("QR", qrImageBase64);

                // ожидание ответа от сервера NewPay
                var paidSum = PaymentHandler.CheckState(qrResponse.SaleToken, new ApiClient(Settings.Default.CheckPayUrl));
                tuple.vm.ShowOkPopup("QR Pay", $@"Оплата {paidSum}. Спасибо.");
            }
            catch (Exception e) when (e is UrlException || e is TokenException || e is TimeoutExceededException)
            {
                tuple.vm.ShowErrorPopup(e.Message);

                // qrResponse is null when the failure came before a QR reply was obtained, and
                // then nothing is sent. Otherwise the refund and the cancel go through the
                // original newPayApiClient, and the stored entry is deleted.
                if (qrResponse != null)
                {
                    newPayApiClient.ReturnPayment(qrResponse.SaleToken, qrResponse.QrSBP);
                    newPayApiClient.CancelPayment(qrResponse.SaleToken);
                    CustomDataDb.Remove(tuple.order.Id);
                }
            }
            catch (Exception e)
            {
                // Any other error, including the amount check above, is shown to the user, and no
                // request is sent.
                tuple.vm.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Получить QR
        /// </summary>
        /// <param name="order">Заказ, для которого необходимо сгенерировать QR код</param>
        /// <param name="newPayApiClient">Клиент для запросов к NewPayAPI</param>
        /// <param name="os">Сервис операций рестокинга</param>
        /// <returns>В случае успеха строку с картинкой в base64</returns>
        /// <exception cref="Exception">Ошибки обращения к сервису генерации QR</exception>
        public static string GetQr(IOrder order, ApiClient newPayApiClient, IOperationService? os = null)
        {
            // валидация суммы к оплате/возврату
            if (order.ResultSum < 1)
            {
                throw new Exception("The amount for payment must be at least 1.");
            }

            os = os ?? PluginContext.Operations;

            // Charges the remaining amount: a ResultSum of 1200 with 200 already paid sends a cost
            // of 1000.
            var qrResponse = newPayApiClient.GetQr(new QrRequest(order, PaymentHandler.GetOrderResultSum(order)));
            var qrImageBase64 = GetQrBase64(qrResponse.QrSBP);
            // The full QR reply is saved for the order before the image is returned; the tuple
            // overload relies on this when it re-reads the entry.
            CustomDataDb.AddOrUpdate(new CustomDataOrder(order.Id, qrResponse));

            return qrImageBase64;
        }
    }
}
