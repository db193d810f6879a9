/*
 * Flattens a loyalty Program into a flat list of coupon actions. The constructor keeps campaigns
 * that are active and either have no PeriodTo or have one later than the local current time. From
 * those it takes the condition-action bindings and keeps only the bindings that contain a coupon
 * condition. For each binding, the first coupon condition's Settings becomes a CouponInfo. Each
 * action's Settings is then deserialized into the ICouponAction type chosen by its TypeName,
 * tagged with that CouponInfo and appended to ActionsList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Newtonsoft.Json;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    /// <summary>
    /// Класс создан для удобного перебора всех акций
    /// </summary>
    public class CuoponProgram
    {
        /// <summary>
        /// В данном конструкторе парсим акции из полученной программы 
        /// </summary>
        /// <param name="program"></param>
        public CuoponProgram(Program program)
        {
            Id = program.Id;
            Name = program.Name;

            // Тут по парам модификаторов и условий отбираем нужные
            ActionsList = new List<ICouponAction>();
            // PeriodTo goes through ToString and then DateTime.Parse, so parsing follows the
            // current culture. Because the comparison is strict, a campaign ending exactly now is
            // dropped.
            var filteredMarketingCampaigns = program.MarketingCampaigns.
                Where(x => x.IsActive && (x.PeriodTo == null || DateTime.Parse(x.PeriodTo.ToString()) > DateTime.Now)).
                SelectMany(x => x.OrderActionConditionBindings).ToList().
                Where(b => b.Conditions.Any(c => c.TypeName == "LoyaltyProgramEngine.Conditions.CouponCondition"));
            foreach (var cm in filteredMarketingCampaigns)
            {
                // First cannot run out of elements here, because the filter above only lets
                // through bindings with at least one coupon condition. If a binding has several,
                // only the first one's settings are used.
                var cou = cm.Conditions.Where(x => x.TypeName == "LoyaltyProgramEngine.Conditions.CouponCondition")
                    .Select(x => JsonConvert.DeserializeObject<CouponInfo>(x.Settings)).First();

                foreach (var action in cm.Actions)
                {
                    // The mapping is OrderPercentDiscountAction to PrecentDiscountAction,
                    // PresentBonusAction to GiftAction, OrderFixedSumDiscountAction to
                    // FixedSumAction, and SpecialPriceAction to SpecialPriceAction.
                    switch (action.TypeName)
                    {
                        case "LoyaltyProgramEngine.Actions.OrderPercentDiscountAction":
                            var percentDiscountAction = JsonConvert.DeserializeObject<PrecentDiscountAction>(action.Settings);
                            percentDiscountAction.SetCouponInfo(cou);
                            ActionsList.Add(percentDiscountAction);
                            break;
                        case "LoyaltyProgramEngine.Actions.PresentBonusAction":
                            var presentBonusAction = JsonConvert.DeserializeObject<GiftAction>(action.Settings);
                            presentBonusAction.SetCouponInfo(cou);
                            ActionsList.Add(presentBonusAction);
                            break;
                        case "LoyaltyProgramEngine.Actions.OrderFixedSumDiscountAction":
                            var FixedSumAction = JsonConvert.DeserializeObject<FixedSumAction>(action.Settings);
                            FixedSumAction.SetCouponInfo(cou);
                            ActionsList.Add(FixedSumAction);
                            break;
                        case "LoyaltyProgramEngine.Actions.SpecialPriceAction":
                            var specialPriceAction = JsonConvert.DeserializeObject<SpecialPriceAction>(action.Settings);
                            specialPriceAction.SetCouponInfo(cou);
                            ActionsList.Add(specialPriceAction);
                            break;
                        default:
                            // Unsupported actions are skipped with only a warning, so ActionsList
                            // can hold fewer entries than there are actions, or none at all.
                            PluginContext.Log.Warn($"Unsupported type '{action.TypeName}' of action '{action.Id}'");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Id программы
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Название программы
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Действия, которые были определены при переборе модификаторов условий
        /// </summary>
        public List<ICouponAction> ActionsList { get; set; }
    }
}
