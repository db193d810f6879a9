namespace ObriRel.AlfaSBP.ApiClient.Dtos.Responses
{
    /// <summary>
    /// Bank reply to QR creation.
    /// </summary>
    public class CreateQrCodeResponse
    {
        public CreateQrCodeResponse(string qrcId, string qrUrl)
        {
            QrcId = qrcId;
            QrUrl = qrUrl;
        }

        ///<summary>
        /// Зашифрованный идентификатор QR-кода
        /// </summary>
        public string QrcId { get; }

        /// <summary>
        /// URL с QR-кодом оплат
        /// </summary>
        public string QrUrl { get; }
    }
}
