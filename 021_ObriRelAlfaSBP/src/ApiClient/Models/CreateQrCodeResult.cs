namespace ObriRel.AlfaSBP.ApiClient.Models
{
    /// <summary>
    /// Result of QR creation; QrcId and QrUrl are meaningful only when IsSucceeded is true.
    /// </summary>
    public class CreateQrCodeResult
    {
        public CreateQrCodeResult(bool isSucceeded, string qrcId, string qrUrl)
        {
            IsSucceeded = isSucceeded;
            QrcId = qrcId;
            QrUrl = qrUrl;
        }

        /// <summary>
        /// Генерация QR-кода              
        /// </summary>
        public bool IsSucceeded { get; }

        /// <summary>
        /// Зашифрованный идентификатор. Для формирования картинки QR и передачи в фискальник
        /// </summary>
        public string QrcId { get; }

        /// <summary>
        /// URL с изображением QR-кода
        /// </summary>
        public string QrUrl { get; }
    }
}
