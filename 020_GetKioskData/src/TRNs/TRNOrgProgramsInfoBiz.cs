/*
 * Describes a program read from JSON as a tree. TRNOrgProgramsInfoBiz holds MarketingCampaigns,
 * each campaign holds OrderActionConditionBindings, and each binding pairs a list of ActionBiz
 * with a list of ConditionBiz. Actions and conditions keep their details only as a Settings string
 * beside a TypeName, and nothing here turns that string into a typed object. The other classes are
 * flat settings shapes in two families: one keyed in PascalCase that picks products by mask
 * values, and one keyed in camelCase that picks products by Guid lists.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.KioskData.TRNs
{
    public class TRNOrgProgramsInfoBiz
    {
        /// <summary>
        /// AppliedOrganizations, Description, NetworkId and WalletId are typed as object, so
        /// Newtonsoft keeps whatever JSON arrives: null, a primitive value, or a JToken for an
        /// object or array. Code that reads them has to check the runtime type.
        /// </summary>
        [JsonProperty("appliedOrganizations")]
        public object AppliedOrganizations { get; set; }

        [JsonProperty("description")]
        public object Description { get; set; }

        [JsonProperty("hasWelcomeBonus")]
        public bool HasWelcomeBonus { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("marketingCampaigns")]
        public List<MarketingCampaign> MarketingCampaigns { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("networkId")]
        public object NetworkId { get; set; }

        [JsonProperty("notifyAboutBalanceChanges")]
        public bool NotifyAboutBalanceChanges { get; set; }

        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        [JsonProperty("programType")]
        public int ProgramType { get; set; }

        /// <summary>
        /// Both ends are nullable, so a missing or null serviceFrom or serviceTo stays null rather
        /// than becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("serviceFrom")]
        public DateTime? ServiceFrom { get; set; }

        [JsonProperty("serviceTo")]
        public DateTime? ServiceTo { get; set; }

        [JsonProperty("templateType")]
        public int TemplateType { get; set; }

        [JsonProperty("walletId")]
        public object WalletId { get; set; }

        [JsonProperty("welcomeBonusSum")]
        public double WelcomeBonusSum { get; set; }
    }

    /// <summary>
    /// TypeName and Settings are plain strings, and the settings stay undecoded here; CheckSum
    /// travels alongside them unchanged.
    /// </summary>
    public class ActionBiz
    {
        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("settings")]
        public string Settings { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }
    }

    /// <summary>
    /// Groups the actions and conditions of one campaign rule; either list is null when its key is
    /// absent from the JSON.
    /// </summary>
    public class OrderActionConditionBinding
    {
        [JsonProperty("actions")]
        public List<ActionBiz> Actions { get; set; }

        [JsonProperty("conditions")]
        public List<ConditionBiz> Conditions { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }
    }

    /// <summary>
    /// Has the same shape as ActionBiz and fills the conditions list of a binding.
    /// </summary>
    public class ConditionBiz
    {
        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("settings")]
        public string Settings { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }
    }

    public class MarketingCampaign
    {
        [JsonProperty("canHoldMoney")]
        public bool CanHoldMoney { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("descriptionForUsers")]
        public object DescriptionForUsers { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameForUser")]
        public object NameForUser { get; set; }

        [JsonProperty("networkId")]
        public object NetworkId { get; set; }

        [JsonProperty("orderActionConditionBindings")]
        public List<OrderActionConditionBinding> OrderActionConditionBindings { get; set; }

        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// Overdraft and periodic bindings are read as untyped objects, so each element becomes a
        /// JToken or primitive instead of an OrderActionConditionBinding.
        /// </summary>
        [JsonProperty("overdraftActionConditionBindings")]
        public List<object> OverdraftActionConditionBindings { get; set; }

        /// <summary>
        /// Nullable like the program's service dates, so an absent period start or end stays null.
        /// </summary>
        [JsonProperty("periodFrom")]
        public DateTime? PeriodFrom { get; set; }

        [JsonProperty("periodTo")]
        public DateTime? PeriodTo { get; set; }

        [JsonProperty("periodicActionConditionBindings")]
        public List<object> PeriodicActionConditionBindings { get; set; }

        [JsonProperty("programId")]
        public string ProgramId { get; set; }
    }

    /// <summary>
    /// Starts the PascalCase family. When serialized, keys such as Items and Suggestion are written
    /// in exactly that case, while reading matches keys case-insensitively by Newtonsoft default.
    /// </summary>
    public class UpsaleActionSettings
    {
        [JsonProperty("Items")]
        public List<Item> Items { get; set; }

        [JsonProperty("Suggestion")]
        public string Suggestion { get; set; }
    }

    public class Item
    {
        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// MaskType is a bare int code whose values carry no names here, while Size and MaskValue stay
    /// strings.
    /// </summary>
    public class MaskItem
    {
        [JsonProperty("Size")]
        public string Size { get; set; }

        [JsonProperty("MaskValue")]
        public string MaskValue { get; set; }

        [JsonProperty("MaskType")]
        public int MaskType { get; set; }

        [JsonProperty("UnitsPrice")]
        public int UnitsPrice { get; set; }
    }

    /// <summary>
    /// Condition shape of the mask-based family: products are picked through MaskItems, and
    /// ItemsCount is decimal, so fractional counts survive.
    /// </summary>
    public class ProductInOrderConditionBiz
    {
        [JsonProperty("CheckedType")]
        public int CheckedType { get; set; }

        [JsonProperty("MaskItems")]
        public List<MaskItem> MaskItems { get; set; }

        [JsonProperty("MultiplicityEnabled")]
        public bool MultiplicityEnabled { get; set; }

        [JsonProperty("IgnoreFreeItems")]
        public bool IgnoreFreeItems { get; set; }

        [JsonProperty("ItemsCount")]
        public decimal ItemsCount { get; set; }
    }

    /// <summary>
    /// Percent discount of the mask-based family; OrderPercentDiscountAction further down carries a
    /// decimal and the same AppliedToDiscountedItems flag under camelCase keys.
    /// </summary>
    public class OrderPercentOrgProgramsActionBiz
    {
        [JsonProperty("DiscountPercent")]
        public decimal DiscountPercent { get; set; }

        [JsonProperty("AppliedToDiscountedItems")]
        public bool AppliedToDiscountedItems { get; set; }
    }

    public class SpecialPriceActionBiz
    {
        [JsonProperty("IncludeModifiers")]
        public bool IncludeModifiers { get; set; }

        [JsonProperty("Items")]
        public List<ItemBiz> Items { get; set; }
    }

    /// <summary>
    /// Fixed-sum shape of the mask-based family, keyed DiscountSum where
    /// OrderFixedSumDiscountAction uses amount.
    /// </summary>
    public class OrderFixedSumOrgProgramsActionBiz
    {
        [JsonProperty("DiscountSum")]
        public decimal DiscountSum { get; set; }
    }

    /// <summary>
    /// One mask-based entry of SpecialPriceActionBiz. MaskType, ApplyMaskFilter and
    /// SpecialPriceType are bare int codes whose values carry no names here.
    /// </summary>
    public class ItemBiz
    {
        [JsonProperty("MaskValue")]
        public string MaskValue { get; set; }

        [JsonProperty("MaskType")]
        public int MaskType { get; set; }

        [JsonProperty("ApplyMaskFilter")]
        public int ApplyMaskFilter { get; set; }

        [JsonProperty("SpecialPriceType")]
        public int SpecialPriceType { get; set; }

        [JsonProperty("Quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("Size")]
        public string Size { get; set; }
    }

    /// <summary>
    /// Starts the camelCase, Guid-based family. Items lists product ids directly, and each string
    /// must parse as a Guid or deserialization throws.
    /// </summary>
    public class ProductInOrderCondition
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("compareType")]
        public int CompareType { get; set; }

        [JsonProperty("items")]
        public List<Guid> Items { get; set; }

        [JsonProperty("multiplicityEnabled")]
        public bool MultiplicityEnabled { get; set; }

        [JsonProperty("ignoreFreeItems")]
        public bool IgnoreFreeItems { get; set; }
    }

    public class ItemCondition
    {
        [JsonProperty("products")]
        public List<Guid> Products { get; set; }
    }

    public class OrderPercentDiscountAction
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("appliedToDiscountedItems")]
        public bool AppliedToDiscountedItems { get; set; }
    }

    public class OrderFixedSumDiscountAction
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    public class SpecialPriceAction
    {
        [JsonProperty("includeModifiers")]
        public bool IncludeModifiers { get; set; }

        [JsonProperty("items")]
        public List<ItemAction> Items { get; set; }
    }

    /// <summary>
    /// Unlike ItemBiz, an ItemAction names its products by Guid and keeps Size as a string;
    /// ApplyType and SpecialPriceType are bare int codes.
    /// </summary>
    public class ItemAction
    {
        [JsonProperty("products")]
        public List<Guid> Products { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("applyType")]
        public int ApplyType { get; set; }

        [JsonProperty("specialPriceType")]
        public int SpecialPriceType { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
