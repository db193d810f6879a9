using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// объект отображения и печати лояльности
    /// </summary>
    public class AdditionalInfoResult
    {
        /// <summary>
        /// Операция, с которой связан доп.контент
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// тип операции/дополнительной информации -авторизация, результат операции, дополнительная информация
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AdditionalInfoType Type { get; set; }
        
        /// <summary>
        /// Тип дополнительной информации - для печати или для отображения
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AdditionalInfoDataType DataType { get; set; }
        
        /// <summary>
        /// Дополнительный контент, например список балансов пользователя{ id, name, description }
        /// </summary>
        public string Data { get; set; }
        
        /// <summary>
        /// Дополнительные контент Заголовок отчёта для печати и другой контент
        /// </summary>
        public string Header { get; set; }
        
        /// <summary>
        /// Дополнительные контент Футер отчёта для печати и другой контент
        /// </summary>
        public string Footer { get; set; }
    }
}
