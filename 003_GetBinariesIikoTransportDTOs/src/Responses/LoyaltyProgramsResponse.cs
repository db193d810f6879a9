/*
 * Loyalty program tree. A response holds programs, each program holds marketing campaigns, each
 * campaign holds three kinds of bindings, and each binding holds actions and conditions. Only
 * order bindings type their conditions as Condition; periodic and overdraft bindings keep them as
 * untyped objects. Periods, settings and checksums stay strings, and some fields are plain object,
 * so callers parse them. None of these classes derive from Response.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class LoyaltyProgramsResponse
    {
        /// <summary>
        /// The key is capital-P "Programs"; reading still matches a lowercase key through
        /// Json.NET's case-insensitive fallback.
        /// </summary>
        [JsonProperty(PropertyName = "Programs")]
        public List<Program> Programs { get; set; }
    }

    /// <summary>
    /// Inside this namespace, Action means this class, not System.Action, because namespace members
    /// are found before using-imported types. Code that imports both namespaces must qualify the
    /// name.
    /// </summary>
    public class Action
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// settings stays a raw string and is not parsed here; reading its content is up to the
        /// caller.
        /// </summary>
        [JsonProperty(PropertyName = "settings")]
        public string Settings { get; set; }

        [JsonProperty(PropertyName = "typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// checkSum is only carried through; nothing here computes or verifies it.
        /// </summary>
        [JsonProperty(PropertyName = "checkSum")]
        public string CheckSum { get; set; }
    }

    /// <summary>
    /// Same four fields as Action. Only OrderActionConditionBinding uses it as a typed list.
    /// </summary>
    public class Condition
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "settings")]
        public string Settings { get; set; }

        [JsonProperty(PropertyName = "typeName")]
        public string TypeName { get; set; }

        [JsonProperty(PropertyName = "checkSum")]
        public string CheckSum { get; set; }
    }

    public class MarketingCampaign
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// programId is a string while Program.Id is a Guid, so matching a campaign to its program
        /// needs a conversion.
        /// </summary>
        [JsonProperty(PropertyName = "programId")]
        public string ProgramId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Period bounds arrive as strings and are not parsed into dates here.
        /// </summary>
        [JsonProperty(PropertyName = "periodFrom")]
        public string PeriodFrom { get; set; }

        [JsonProperty(PropertyName = "periodTo")]
        public string PeriodTo { get; set; }

        /// <summary>
        /// Three binding lists, split by kind. Only the order kind types its conditions as
        /// Condition.
        /// </summary>
        [JsonProperty(PropertyName = "orderActionConditionBindings")]
        public List<OrderActionConditionBinding> OrderActionConditionBindings { get; set; }

        [JsonProperty(PropertyName = "periodicActionConditionBindings")]
        public List<PeriodicActionConditionBinding> PeriodicActionConditionBindings { get; set; }

        [JsonProperty(PropertyName = "overdraftActionConditionBindings")]
        public List<OverdraftActionConditionBinding> OverdraftActionConditionBindings { get; set; }
    }

    public class OrderActionConditionBinding
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// stopFurtherExecution is only a flag here; no code in these classes acts on it.
        /// </summary>
        [JsonProperty(PropertyName = "stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        [JsonProperty(PropertyName = "actions")]
        public List<Action> Actions { get; set; }

        [JsonProperty(PropertyName = "conditions")]
        public List<Condition> Conditions { get; set; }
    }

    public class OverdraftActionConditionBinding
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        [JsonProperty(PropertyName = "actions")]
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Conditions are untyped objects here, unlike OrderActionConditionBinding.
        /// </summary>
        [JsonProperty(PropertyName = "conditions")]
        public List<object> Conditions { get; set; }
    }

    public class PeriodicActionConditionBinding
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        [JsonProperty(PropertyName = "actions")]
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Same untyped conditions as the overdraft binding; the two classes have identical shapes.
        /// </summary>
        [JsonProperty(PropertyName = "conditions")]
        public List<object> Conditions { get; set; }
    }

    public class Program
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "serviceFrom")]
        public string ServiceFrom { get; set; }

        /// <summary>
        /// serviceTo is object while serviceFrom is string. With Json.NET's default date handling,
        /// a date-like value becomes DateTime, and an absent value becomes null.
        /// </summary>
        [JsonProperty(PropertyName = "serviceTo")]
        public object ServiceTo { get; set; }

        [JsonProperty(PropertyName = "notifyAboutBalanceChanges")]
        public bool NotifyAboutBalanceChanges { get; set; }

        /// <summary>
        /// programType, templateType and refillType arrive as plain ints; no enum maps them here.
        /// </summary>
        [JsonProperty(PropertyName = "programType")]
        public int ProgramType { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Nullable, so a program without a wallet reads as null instead of Guid.Empty.
        /// </summary>
        [JsonProperty(PropertyName = "walletId")]
        public Guid? WalletId { get; set; }

        [JsonProperty(PropertyName = "marketingCampaigns")]
        public List<MarketingCampaign> MarketingCampaigns { get; set; }

        /// <summary>
        /// appliedOrganizations is untyped; an array arrives as JArray.
        /// </summary>
        [JsonProperty(PropertyName = "appliedOrganizations")]
        public object AppliedOrganizations { get; set; }

        [JsonProperty(PropertyName = "templateType")]
        public int TemplateType { get; set; }

        [JsonProperty(PropertyName = "hasWelcomeBonus")]
        public bool HasWelcomeBonus { get; set; }

        /// <summary>
        /// double, unlike the decimal amounts in requests, so a value such as 0.1 is stored with
        /// binary rounding.
        /// </summary>
        [JsonProperty(PropertyName = "welcomeBonusSum")]
        public double WelcomeBonusSum { get; set; }

        [JsonProperty(PropertyName = "isExchangeRateEnabled")]
        public bool IsExchangeRateEnabled { get; set; }

        [JsonProperty(PropertyName = "refillType")]
        public int RefillType { get; set; }
    }
}
