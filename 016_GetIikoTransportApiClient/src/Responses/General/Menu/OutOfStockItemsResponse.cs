using Get.IikoTransportApiClient.DTOs.Response.Menu.OutOfStockItems;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
    /// <summary>
    /// Получить прознаки «В стопе» блюд по подразделениям
    /// </summary>
    public class OutOfStockItemsResponse : Response
    {
        /// <summary>
        /// Терминалы.
        /// Terminals
        /// </summary>
        [JsonProperty("terminalGroupStopLists")]
        public List<TerminalGroupStopList> TerminalGroupStopLists;
    }
}
