using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Фискальные данные.
    /// </summary>
    /// <remarks>
    /// Инфоа которая приходит от кассира.
    /// </remarks>
    public class FiscalData
    {
        /// <summary>
        /// Newtonsoft uses this parameterless constructor when deserializing. The sign tag
        /// therefore starts at 1 and is replaced only if the JSON carries it.
        /// </summary>
        public FiscalData()
        {
            SignOfTheSubjectOfCalculationTag = 1;
        }
        
        /// <summary>
        /// Every tag except the sign is optional here. The sign has no default in this overload and
        /// must be passed explicitly.
        /// </summary>
        public FiscalData(
            int? unitTag,
            double? amountTag,
            string foivIdTag,
            string foundationDocumentDataTag,
            string foundationDocumentDocumentNumberTag,
            string industrialPropsValueTag,
            int signOfTheSubjectOfCalculationTag)
        {
            // The JSON keys are the numeric names set in JsonProperty, so renaming these
            // properties does not change the wire format.
            UnitTag = unitTag;
            AmountTag = amountTag;
            FoivIdTag = foivIdTag;
            FoundationDocumentDataTag = foundationDocumentDataTag;
            FoundationDocumentDocumentNumberTag = foundationDocumentDocumentNumberTag;
            IndustrialPropsValueTag = industrialPropsValueTag;
            SignOfTheSubjectOfCalculationTag = signOfTheSubjectOfCalculationTag;
        }

        /// <summary>
        /// Единица измерения предмета оплаты.
        /// 0 - штука, 10 - грамм.
        /// </summary>
        [JsonProperty("2108")]
        public int? UnitTag { get; set; }

        /// <summary>
        /// Количество предмета оплаты.
        /// </summary>
        [JsonProperty("1023")]
        public double? AmountTag { get; set; }

        /// <summary>
        /// Идентификатор ФОИВ, предоставивший сведения о проверочной покупке.
        /// Приводится в строковом виде, формат - 5*
        /// </summary>
        [JsonProperty("1262")]
        public string FoivIdTag { get; set; }

        /// <summary>
        /// Реквизиты основания проверочной закупки.
        /// В строковом виде, формат - [1074], где 1074 - стринг. 
        /// </summary>
        [JsonProperty("1263")]
        public string FoundationDocumentDataTag { get; set; }

        /// <summary>
        /// Номер основания проверочной закупки.
        /// В строковом виде, формат - стринг, 16 порядок. 
        /// </summary>
        [JsonProperty("1264")]
        public string FoundationDocumentDocumentNumberTag { get; set; }

        /// <summary>
        /// Признак предметов в составе отраслевого реквизита чека.
        /// </summary>
        [JsonProperty("1265")]
        public string IndustrialPropsValueTag { get; set; }

        /// <summary>
        /// Признак предмета расчета.
        /// </summary>
        [JsonProperty("1212")]
        public int SignOfTheSubjectOfCalculationTag { get; set; }
    }
}
