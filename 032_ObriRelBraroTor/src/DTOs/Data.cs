using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Данные QR-кода в ответе банка
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Идентификатор созданного QR-кода. 
        /// Необходим для дальнейшего опроса статуса выполнения операции.
        /// </summary>
        [JsonProperty("qrcId")]
        public string QrcId { get; set; }

        /// <summary>
        /// NSPK/EMVCo строка QR-кода.Для оплаты данного счета сформируйте новый QR-код 
        /// из значения этого поля и предоставьте клиенту для сканирования в мобильном приложении банка.
        /// </summary>
        [JsonProperty("payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Значение поля payload закодированное в base64. Не обязательное.
        /// </summary>
        [JsonProperty("payloadBase64")]
        public string PayloadBase64 { get; set; }

        /// <summary>
        /// Статус QR-кода на момент создания."NEW" – создан,"EXPIRED" – истек.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Уникальный номер платежа в Системе быстрых платежей. 
        /// Заполняется и возвращается, если был передан статус "EXPIRED" , "ACCEPTED". 
        /// Размер поля - 28 символов. Формат:
        /// * 1 - 6 символы YYMMDD(дата создания документа);
        /// * 7 - 9 символы БИК банка плательщика;
        /// * 10 – 12 символы БИК банка получателя;
        /// * 13 – 28 символы идентификатор документа.
        /// </summary>
        [JsonProperty("trxId")]
        public string TrxId { get; set; }
    }
}
