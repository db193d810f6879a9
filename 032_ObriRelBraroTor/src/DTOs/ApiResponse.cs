using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Стандартный ответ на запрос от банка
    /// </summary>
    public class ApiResponse
    {
        /// <summary>
        /// Сквозной уникальный номер заявки на перевод. Рекомендуется формат:
        /// 1 - 8 символы – фиксированный префикс internet;
        /// 9 символ – номер филиала(0 – если нет филиала);
        /// 10 – 12 символы – ID пользователя;
        /// 13 – 24 символы – внутренний номер перевода, GUID;
        /// 25 символ – проверочный бит.
        /// Параметр необходимо сохранить для дальнейшего контроля (статусов) операции (на случай непреднамеренного обрыва связи с Извне для последующего получения информации о результатах).
        /// </summary>
        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        /// <summary>
        /// Код операции
        /// Содержит статус выполнения запроса. Возможны следующие статусы:
        /// * 1 – операция успешно выполнена (SUCCESS);
        /// * 2 – внутренняя ошибка сервера(SERVER_ERROR);
        /// * 3 – операция разрешена для работы, но не может быть выполнена из-за временной проблемы в Банке, может быть выполнена повторно (REQUEST_ERROR(TEMPORARY_STATUS));
        /// * 4 – фатальная ошибка, обработка запроса невозможна(REQUEST_ERROR).
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// Free-form text from the bank alongside Code; it is not interpreted here.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
