/*
 * Fields shared by every API reply: a status code, an optional numeric error code and an error
 * text. ErrorCodeDescription maps the numeric code to a Russian description.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class Response
    {
        /// <summary>
        /// Private lookup table shared by all instances; this class never modifies it.
        /// </summary>
        private static Dictionary<int, string> _errorsCodesDescriptions = new Dictionary<int, string>()
        {
            { 100, "Невозможно создать операцию" },
            { 101, "Операция не найдена" },
            { 102, "Операция устарела" },
            { 103, "Операция в статусе возврата" },
            { 104, "Недостаточно средств для перевода" },
            { 105, "Сумма возврата превышает стоимость операции" },
            { 401, "Неверный ключ" },
            { 402, "Не найден филиал" },
            { 403, "Неверные параметры запроса" },
            { 404, "Функционал недоступен" },
            { 411, "Не найдена касса" },
            { 412, "Превышен лимит создания касс на данном филиале" }
        };

        [JsonProperty("code")]
        public ResponseStatusTypes Code { get; set; }

        [JsonProperty("codeError")]
        public int? ErrorCode { get; set; }

        [JsonProperty("error")]
        public string ErrorMessage { get; set; }

        public string ErrorCodeDescription
        {
            get
            {
                // A null ErrorCode gives an empty string. A non-null code is looked up with the
                // indexer, which throws KeyNotFoundException for a code absent from the table,
                // such as 500.
                return ErrorCode.HasValue
                    ? _errorsCodesDescriptions[ErrorCode.Value]
                    : string.Empty;
            }
        }
    }
}
