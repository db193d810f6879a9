using ObriRel.BraroTor.Handlers;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Resto.Front.Api;
using System;
using System.IO;
using System.Net.Http;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Запрос на возврата платежа по QR-коду
    /// </summary>
    public class QrRefundRequest
    {
        public const string CurrencyCode = "RUB"; // Необходимо заполнить поле currency, value = 'RUB' (реплицируется из запроса).

        /// <summary>
        /// Уникальный номер заявки на перевод. Рекомендуется формат:
        ///1-8 символы – фиксированный префикс internet;
        ///9 символ – номер филиала(0 – если нет филиала);
        ///10 – 12 символы – ID пользователя;
        ///13 – 24 символы – внутренний номер перевода, GUID;
        ///25 символ – проверочный бит.
        /// Длина от 1 до 100.Значения повторяться не должны.
        /// </summary>
        [JsonProperty("sourceId", Order = 1)]
        public string SourceId { get; set; }

        /// <summary>
        /// Ссылка непосредственно на платежную операцию (sourceId из исходного запроса).
        /// </summary>
        [JsonProperty("originalId", Order = 2)]
        public string OriginalId { get; set; }

        /// <summary>
        /// Сумма платежа в копейках.
        /// </summary>
        [JsonProperty("amount", Order = 3)]
        public int Amount { get; set; }

        /// <summary>
        /// Необходимо заполнить поле currency, value = 'RUB' (реплицируется из запроса). Длина от 1 до 100.Значения произвольные.
        /// </summary>
        [JsonProperty("currency", Order = 4)]
        public string Currency { get; set; }

        /// <summary>
        /// Назначение платежа. Рекомендуется формат:
        /// * 1-4 символы – фиксированное значение MID:;
        /// * 5 – 18 символы – пробелы + ID терминала или ID платежного аккаунта(значение параметра ВО - 12 или 25);
        /// * 19 – 24 символы – пробелы + DATE: дата обработки операции в формате ДД:ММ:ГГГГ;
        /// * 25 – 226 символы – пробелы + текст пользователя или OPER: имя последней операции, проведенной по телефону или заяке.
        /// </summary>
        [JsonProperty("refundPurpose", Order = 5)]
        public string RefundPurpose { get; set; } // Defines the purpose of the payment.

        /// <summary>
        /// ID терминала, с которого инициирован платеж(поиск узла производить по полю PayIQTerminalID таблицы terminal).
        /// </summary>
        [JsonProperty("terminalId", Order = 6)]
        public string TerminalId { get; set; }

        /// <summary>
        /// ID Торговой точки, указанный при онбординге / 
        /// Если в запросе присутствует «terminalId», то необходимо передавать ID Торговой точки terminal.idmerchant
        /// </summary>
        [JsonProperty("merchantId", Order = 7)]
        public string MerchantId { get; set; }
        /// <summary>
        /// RSA-подпись запроса по Base64, Обязательное поле. Создается на основе JSON – строки без пробелов.
        /// В алгоритме подписи не должны задействоваться следующие поля – статус, состоянии , код, подпись.
        /// </summary>
        [JsonProperty("msgSign", Order = 8)]
        public string MsgSign { get; set; }

        /// <summary>
        /// Property assignments run in declaration order and the signature must come last, because
        /// it serializes the object as it stands; moving it earlier would sign null fields.
        /// </summary>
        public QrRefundRequest(QrResponse qrResponse, int amount)
        {
            try
            {
                // A new source id per refund request; OriginalId points back to the payment being
                // refunded.
                SourceId = Helpers.GetSourceId();
                OriginalId = qrResponse.SourceId;
                Amount = amount;
                Currency = CurrencyCode;
                TerminalId = Helpers.GetTerminalId();
                MerchantId = Properties.Settings.Default.MerchantId;
                RefundPurpose = GetRefundPurpose("REF");
                // MsgSign is still null here, so NullValueHandling.Ignore keeps it out of the
                // signed JSON.
                MsgSign = GetMsgSign();
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failed signature or missing key file aborts the
                // refund.
                PluginContext.Log.Error("Ошибка при создании QrRefundRequest: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Same format as the payment purpose, with operation "REF".
        /// </summary>
        private string GetRefundPurpose(string operationType) => $"MID:{Properties.Settings.Default.MerchantId} DATE:{DateTime.Now:dd.MM.yyyy} OPER:{operationType}";

        private string GetMsgSign()
        {
            string privateKeyPath = Properties.Settings.Default.PrivateKeyPath;

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            // Field order in the signed string follows the JsonProperty Order values 1 to 8;
            // changing them changes the signature.
            string jsonString = JsonConvert.SerializeObject(this, Formatting.None, settings);
            // Removes every space, including those inside values such as the purpose "MID:x
            // DATE:y", so the signed text differs from the sent text; the receiving side must
            // strip them the same way.
            jsonString = jsonString.Replace(" ", ""); // Убираем все пробелы. В документации указано про отсутствие пробелов, но Сбер про отсуствии в примерах имеет пробелы

            PluginContext.Log.Info("Serialized JSON for MsgSign: " + jsonString);
            // Signature covers the UTF-8 bytes of the compact string.
            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
            // Генерация подписи
            AsymmetricKeyParameter privateKey = LoadPrivateKey(privateKeyPath);
            return Convert.ToBase64String(CreateSignature(jsonBytes, privateKey));
        }

        /// <summary>
        /// Загружает приватный ключ из файла с помощью PemReader.
        /// </summary>
        private static AsymmetricKeyParameter LoadPrivateKey(string privateKeyPath)
        {
            // The key file is read on every refund; a missing path throws and is caught by the
            // constructor.
            using (StreamReader reader = File.OpenText(privateKeyPath))
            {
                // PemReader returns a key pair for traditional private key PEM and a bare key
                // parameter for PKCS#8.
                object pemObj = new PemReader(reader).ReadObject();
                var pair = pemObj as AsymmetricCipherKeyPair;
                if (pair != null)
                {
                    // PKCS#1 ключ: AsymmetricCipherKeyPair, приватный ключ в свойстве Private.
                    return pair.Private;
                }
                var priv = pemObj as AsymmetricKeyParameter;
                if (priv != null)
                {
                    // PKCS#8 ключ
                    return priv;
                }
                // Also reached for an empty file, where ReadObject returns null.
                throw new InvalidOperationException("Файл не содержит корректный приватный ключ (PKCS#1 или PKCS#8).");
            }
        }

        /// <summary>
        /// Создает RSA-подпись для данных.
        /// </summary>
        /// <param name="data">Данные, для которых создается подпись.</param>
        /// <param name="privateKey">Приватный ключ RSA.</param>
        /// <returns>Байтовый массив, содержащий подпись.</returns>
        static byte[] CreateSignature(byte[] data, AsymmetricKeyParameter privateKey)
        {
            // Создаем подписанта, используя алгоритм SHA256 с RSA
            ISigner signer;

            // Hash is always SHA-256; only the key type picks RSA or ECDSA.
            if (privateKey is RsaKeyParameters)
            {
                signer = SignerUtilities.GetSigner("SHA256withRSA");
            }
            else if (privateKey is ECPrivateKeyParameters)
            {
                signer = SignerUtilities.GetSigner("SHA256withECDSA"); // Или другая схема для ECDSA
            }
            else
            {
                throw new Exception("Неподдерживаемый тип ключа: " + privateKey.GetType().Name);
            }

            // Must be initialised for signing before data is fed in.
            signer.Init(true, privateKey); // true - для генерации подписи
            signer.BlockUpdate(data, 0, data.Length);

            // Генерируем подпись
            return signer.GenerateSignature();
        }
    }
}
