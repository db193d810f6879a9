/*
 * Loads the loyalty programs from the transport service, caches the active ones, and derives from
 * them the coupon-driven actions. These actions are split into those tied to selected coupon
 * series and those valid for any series. GenerateCouponsProgramsInfo fetches programs through
 * GetPrograms when needed and then fills the two action lists that GetCouponActions reads, so it
 * must have completed first. CheckManualConditions separately resolves the auto-applied manual
 * condition ids from settings, and GetManualConditionsIds hands out copies of them.
 */
using Get.IikoTransportApiClient.Requests;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions;
using ObriRel.Front.IIkoCard5.DTOs;
using ManualCondition = Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.DiscountsAndPromotions.ManualCondition;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace ObriRel.Front.IIkoCard5
{
    /// <summary>
    /// Класс отвечающий за работу с программами на транспортном сервисе
    /// </summary>
    public class BonusProgramsHelper
    {
        internal const string GiftsActionTypeName = "LoyaltyProgramEngine.Actions.PresentBonusAction";
        internal const string PrecentDiscountActionTypeName = "LoyaltyProgramEngine.Actions.OrderPercentDiscountAction";
        internal const string FixSumDiscountActionTypeName = "LoyaltyProgramEngine.Actions.OrderFixedSumDiscountAction";
        internal const string SpecialPriceActionTypeName = "LoyaltyProgramEngine.Actions.SpecialPriceAction";
        /// <summary>
        /// Matched against each condition's TypeName to decide which programs count as coupon
        /// programs.
        /// </summary>
        internal const string CouponConditionTypeName = "LoyaltyProgramEngine.Conditions.CouponCondition";

        /// <summary>
        /// Active programs from the last fetch: null until GetPrograms first finishes, and an empty
        /// list after a failed fetch.
        /// </summary>
        private List<Program> _bonusesPrograms;
        private List<CuoponProgram> _couponsPrograms;
        private List<ICouponAction> _couponsProgramsActionsBySeries;
        private List<ICouponAction> _couponsProgramsActionsForAllSeries;

        /// <summary>
        /// Set after any fetch attempt, successful or not, so GenerateCouponsProgramsInfo does not
        /// fetch again unless asked to regenerate.
        /// </summary>
        private bool IsProgramsReceived;
        private bool IsGettingPrograms;

        /// <summary>
        /// Возвращает список активных программ
        /// </summary>
        /// <returns>Список активных программ</returns>
        internal async Task<List<Program>> GetPrograms(bool isNeedThrowException = false, bool regenerate = false)
        {
            try
            {
                // The body runs before the check, so every call waits at least one second, then
                // keeps waiting in one-second steps while another call holds IsGettingPrograms.
                do
                    await Task.Delay(1000).ConfigureAwait(false); //Ждем выполнения текущего запроса, чтоб не выполнять повторно..
                while (IsGettingPrograms);
                // A concurrent call that finished first leaves its list here, so this call returns
                // it instead of asking the service again, unless regenerate asks for a fresh list.
                if (_bonusesPrograms != null && !regenerate) return _bonusesPrograms; //...случай когда запрос выполнился

                IsGettingPrograms = true;
                await Task.Delay(100).ConfigureAwait(false);

                var allPrograms = await IIkoCard5Plugin.TransportApiClient.GetLoyaltyPrograms().ConfigureAwait(false);
                // Keeps programs that are active and either have no ServiceTo or whose ServiceTo,
                // turned into a string and parsed back, is later than the local time now; a
                // program that ended yesterday is dropped even if IsActive.
                _bonusesPrograms = allPrograms.Where(x => x.IsActive && (x.ServiceTo == null || DateTime.Parse($"{x.ServiceTo}") > DateTime.Now)).ToList();
                return _bonusesPrograms;
            }
            catch (Exception ex)
            {
                // After a failure the cache is an empty list, not null, so later calls return it
                // without a new request unless regenerate is set.
                _bonusesPrograms = new List<Program>();
                PluginContext.Log.Error($"{ex}");
                if (isNeedThrowException)
                    throw;
            }
            finally
            {
                // Runs on success and on failure, so waiting callers stop polling.
                IsProgramsReceived = true;
                IsGettingPrograms = false;
            }

            return _bonusesPrograms;
        }

        internal void CheckManualConditions()
        {
            try
            {
                // An empty or blank value means nothing is auto-applied, "*" takes every condition
                // the service returns, and anything else is read as semicolon-separated GUIDs.
                var manualConditionIdsString = Properties.Settings.Default.AutoAppliedManualConditionsIds;

                if (string.IsNullOrWhiteSpace(manualConditionIdsString))
                    return;

                List<ManualCondition> manualConditions = IIkoCard5Plugin.TransportApiClient.GetManualConditions();

                if (manualConditionIdsString != "*")
                {
                    // Entries that are not valid GUIDs after trimming are silently skipped; "abc;
                    // 3f2504e0-4f89-11d3-9a0c-0305e82c3301" yields one id.
                    var settingsManualConditionsIds = manualConditionIdsString.Split(';')
                        .Where(x => Guid.TryParse(x.Trim(), out _))
                        .Select(x => Guid.Parse(x.Trim()))
                        .ToList();
                    // An id listed in settings but not returned by the service is ignored.
                    manualConditions = manualConditions
                        .Where(x => settingsManualConditionsIds.Contains(x.Id))
                        .ToList();
                }
                // If anything above throws, the previous id list is kept.
                _manualConditionsIds = manualConditions.Select(x => x.Id).ToList();
                PluginContext.Log.Info($"AutoAppliedManualConditionsIds: {JsonConvert.SerializeObject(manualConditions)}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        internal async Task GenerateCouponsProgramsInfo(bool regenerate = false)
        {
            // Failures inside GetPrograms are logged there and not rethrown here, because
            // isNeedThrowException is left false.
            if (regenerate || !IsProgramsReceived)
                await GetPrograms(regenerate: regenerate);

            try
            {
                // A program counts as a coupon program if any condition in any binding of any of
                // its campaigns has the coupon condition type.
                _couponsPrograms = _bonusesPrograms
                    .Where(p => p.MarketingCampaigns.Any(m => m.OrderActionConditionBindings.Any(b => b.Conditions.Any(c => c.TypeName == CouponConditionTypeName))))
                    .Select(x => new CuoponProgram(x))
                    .ToList();

                //Загружаем выбранную информацию по программам с купонами
                var allActions = _couponsPrograms.SelectMany(x => x.ActionsList).ToList();

                // These actions are filtered by series id in GetCouponActions. The any-series
                // actions on the next step go to every coupon.
                _couponsProgramsActionsBySeries = allActions.Where(x => x.CouponInfo.PresenceType.Equals(CouponsSeriesInfoTypes.Selected)).ToList();
                PluginContext.Log.Info($"_couponsProgramsActionsBySeries:\n{JsonConvert.SerializeObject(_couponsProgramsActionsBySeries)}");

                _couponsProgramsActionsForAllSeries = allActions.Where(x => x.CouponInfo.PresenceType.Equals(CouponsSeriesInfoTypes.Any)).ToList();
                PluginContext.Log.Info($"_couponsProgramsActionsForAllSeries:\n{JsonConvert.SerializeObject(_couponsProgramsActionsForAllSeries)}");

                // In coupons-only mode, finding no coupon actions shows an error on the front and
                // logs it, but processing goes on.
                if (Properties.Settings.Default.IsOnlyCoupons)
                    if (!_couponsProgramsActionsBySeries.Any() && !_couponsProgramsActionsForAllSeries.Any())
                    {
                        PluginContext.Operations.AddErrorMessage(Properties.Resources.NoActiveCouponProgramsErrorMessage, "External IikoCard Plugin");
                        PluginContext.Log.Error("No active coupon programs found while working mode is set to 'Coupons' only. Please refresh the coupon list in the menu.");
                    }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                // The error is rethrown only when the caller asked for an explicit refresh.
                if (regenerate)
                    throw;
            }
        }

        internal List<ICouponAction> GetCouponActions(Guid couponSeriesId)
        {
            // Any-series actions come first, then the selected-series actions whose series list
            // contains couponSeriesId. A new list is built each time, so callers can change it
            // without touching the cache.
            var result = new List<ICouponAction>(_couponsProgramsActionsForAllSeries);
            result.AddRange(new List<ICouponAction>(_couponsProgramsActionsBySeries.Where(x => x.CouponInfo.CouponSeriesIds.Contains(couponSeriesId))));
            return result;
        }

        private List<Guid> _manualConditionsIds = new List<Guid>();
        internal List<Guid> GetManualConditionsIds()
        {
            // A copy is returned, so callers cannot alter the stored ids.
            return new List<Guid>(_manualConditionsIds);
        }
    }
}
