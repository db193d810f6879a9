/*
 * Splits terminal group ids into those that were woken and those that failed; it does not extend
 * Response.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.TerminalGroups
{
    // Класс ответа метода выведения терминалов из спящего режима
    public class TerminalGroupAwakeResponse 
    {
        /// <summary>
        /// Either list stays null when its key is absent, so check it before iterating.
        /// </summary>
        [JsonProperty("successfullyProcessed", NullValueHandling = NullValueHandling.Ignore)]
        public List <Guid> SuccessfullyProcessed;
        
        [JsonProperty("failedProcessed", NullValueHandling = NullValueHandling.Ignore)]
        public List <Guid> FailedProcessed;
    }
}
