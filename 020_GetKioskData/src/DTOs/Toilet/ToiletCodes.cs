using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs.Toilet
{
    /// <summary>
    /// Коды туалета, печатаемые на чеке (файл toiletCodes)
    /// </summary>
    public class ToiletCodes
    {
        [JsonProperty("codes")]
        public List<CodeInfo> Codes { get; set; } = new List<CodeInfo>();
    }

    /// <summary>
    /// Код на диапазон дат (StartDate–EndDate) или на число месяца (Number + MonthType)
    /// </summary>
    public class CodeInfo
    {
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("number")]
        public int? Number { get; set; }

        [JsonProperty("monthType")]
        public string MonthType { get; set; }

        [JsonProperty("printTimeStart")]
        public string PrintTimeStart { get; set; }

        [JsonProperty("printTimeEnd")]
        public string PrintTimeEnd { get; set; }

        [JsonProperty("additionalInfo")]
        public CodeAdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Что печатается: данные и их вид (имя значения DataType)
    /// </summary>
    public class CodeAdditionalInfo
    {
        [JsonProperty("Operation")]
        public string Operation { get; set; } = "Print";

        [JsonProperty("Type")]
        public string Type { get; set; } = "Receipt";

        [JsonProperty("DataType")]
        public string DataType { get; set; }

        [JsonProperty("Data")]
        public string Data { get; set; }

        [JsonProperty("Header")]
        public string Header { get; set; }

        [JsonProperty("Footer")]
        public string Footer { get; set; }
    }
}
