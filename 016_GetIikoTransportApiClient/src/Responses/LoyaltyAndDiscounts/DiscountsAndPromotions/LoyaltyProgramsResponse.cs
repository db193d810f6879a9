using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    // Класс ответа на запрос получения информации по маркетинговым акциям
    public class LoyaltyProgramsResponse
    {
        /// <summary>
        /// The key is capitalised "Programs" and must match the payload exactly.
        /// </summary>
        [JsonProperty("Programs")]
        public List<Program> Programs { get; set; }
    }

    // Класс маркетинговой акции
    public class Program
    {
        // Id программы мероприятия
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
        
        // Дата и время начала обслуживания программы лояльности в формате yyyy-mm-ddThh:mm:ss.ssssssZ, например: 2024-12-01T00:00:00.0000000
        [JsonProperty("serviceFrom")]
        public string ServiceFrom { get; set; }

        // Дата и время окончания обслуживания программы лояльности в формате yyyy-mm-ddThh:mm:ss.ssssssZ, например: 2024-12-10 23:59:59.9990000
        [JsonProperty("serviceTo")]
        public object ServiceTo { get; set; }

        [JsonProperty("notifyAboutBalanceChanges")]
        public bool NotifyAboutBalanceChanges { get; set; }
        
        /*programType COALite = 1 программа лояльности для использования в RMS,
        programType OnlyDiscount = 2 программа лояльности для использования в IikoCard,
        programType Combined = 3 Смешанная программа лояльности для использования в RMS*/
        [JsonProperty("programType")]
        public int ProgramType { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("walletId")]
        public Guid? WalletId { get; set; }

        // Список маркетинговых кампаний
        [JsonProperty("marketingCampaigns")]
        public List<MarketingCampaign> MarketingCampaigns { get; set; }

        [JsonProperty("appliedOrganizations")]
        public object AppliedOrganizations { get; set; }

        
        /*templateType 0 — Unknown
        templateType 1 — Bonus
        templateType 2 — Discount
        templateType 3 — Stamps
        templateType 4 — Mixed
        templateType 5 — Intervention
        templateType 6 — CumulativeStamps
        templateType 7 — PaidStamps
        templateType 8 — PaidIntervention*/
        [JsonProperty("templateType")]
        public int TemplateType { get; set; }

        [JsonProperty("hasWelcomeBonus")]
        public bool HasWelcomeBonus { get; set; }

        [JsonProperty("welcomeBonusSum")]
        public decimal WelcomeBonusSum { get; set; }

        [JsonProperty("isExchangeRateEnabled")]
        public bool IsExchangeRateEnabled { get; set; }

        /*refillType SuccessfulPaymentRefill = 0 реализация логики начисления карты: после успешной оплаты счета,
        DayCloseRefill = 1 после закрытия дня в точке продаж*/
        [JsonProperty("refillType")]
        public int RefillType { get; set; }
    }

    // Класс кампании маркетинговых акций
    public class MarketingCampaign
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("programId")]
        public string ProgramId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        // Дата и время начала обслуживания маркетинговой кампании в формате yyyy-mm-ddThh:mm:ss.ssssssZ, например: 2024-12-01T00:00:00.0000000
        [JsonProperty("periodFrom")]
        public string PeriodFrom { get; set; }

        // Дата и время окончания обслуживания маркетинговой кампании в формате yyyy-mm-ddThh:mm:ss.ssssssZ, например: 2024-12-10 23:59:59.9990000
        [JsonProperty("periodTo")]
        public string PeriodTo { get; set; }

        // Связи прямого действия "исполняемое действие" - "условия исполнения"
        [JsonProperty("orderActionConditionBindings")]
        public List<OrderActionConditionBinding> OrderActionConditionBindings { get; set; }

        // Связи прямого действия по расписанию "исполняемое действие" - "условия исполнения"
        [JsonProperty("periodicActionConditionBindings")]
        public List<PeriodicActionConditionBinding> PeriodicActionConditionBindings { get; set; }

        // Связи возврата средств "возвращаемое действие" - "условия возврата средств"
        [JsonProperty("overdraftActionConditionBindings")]
        public List<OverdraftActionConditionBinding> OverdraftActionConditionBindings { get; set; }
    }

    // Класс связи исполняемого действия и условия исполнения
    public class OrderActionConditionBinding
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        // stopFurtherExecution - флаг, указывающий на необходимость остановки выполнения последующих привязок действий с условиями в случае, когда условия привязанных действий выполнены
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        // Маркетинговые действия
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }

        // Маркетинговые условия
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
    }

    // Класс связи возвращаемого действия и условия возврата средств
    public class OverdraftActionConditionBinding
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        // stopFurtherExecution - флаг, указывающий на необходимость остановки выполнения последующих привязок действий с условиями в случае, когда условия привязанных действий выполнены
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        // Маркетинговые действия
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }

        // Маркетинговые условия
        [JsonProperty("conditions")]
        public List<object> Conditions { get; set; }
    }

    // Класс связи действия по расписанию и условия возврата средств
    public class PeriodicActionConditionBinding
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        // stopFurtherExecution - флаг, указывающий на необходимость остановки выполнения последующих привязок действий с условиями в случае, когда условия привязанных действий выполнены
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        // Маркетинговые действия
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }

        // Маркетинговые условия
        [JsonProperty("conditions")]
        public List<object> Conditions { get; set; }
    }

    // Класс маркетинговых действий
    public class Action
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("settings")]
        public string Settings { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }
    }

    // Класс маркетинговых условия
    public class Condition
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("settings")]
        public string Settings { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }
    }
}
