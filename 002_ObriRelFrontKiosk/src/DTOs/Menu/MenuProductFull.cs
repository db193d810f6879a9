/*
 * Builds the kiosk's JSON view of one menu product, either by merging a Resto.Front.Api product
 * with its matching entry from the external menus or by wrapping an external combo on its own. The
 * regular-item constructor copies the front product, then sets tax, the size scale, marking data
 * and sale availability. When an external entry is found, it then overwrites name, translations,
 * price, description, tags and weight from that entry. Availability checks run in a fixed order
 * and stop at the first failure, which they record as the reason. Media comes from downloaded
 * external URLs through a repository service that is resolved lazily and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Converters;
using ObriRel.Front.Kiosk.Exceptions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Taxes;
using ExternalMenuSettings = Get.KioskData.Menu.ExternalMenuSettings;
using HierarchyMenuItem = Get.KioskData.Menu.HierarchyMenuItem;
using Media = Get.KioskData.DTOs.Media.Media;
using ProductLanviLor = Get.KioskData.Menu.ProductLanviLor;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class MenuProductFull
    {
        private static readonly Encoding win1251 = Encoding.GetEncoding("Windows-1251");
        private static readonly Encoding utf8 = Encoding.GetEncoding("UTF-8");

        /// <summary>
        /// Read once, when the type is first used, from the AdultProductTags setting after an
        /// encoding round trip; the text is split on single spaces and empty pieces are dropped, so
        /// "a  b" yields two tags.
        /// </summary>
        private static readonly List<string> _adultProductTags =
            win1251.GetString(Encoding.Convert(utf8, win1251,
                    win1251.GetBytes(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.AdultProductTags))))
                .Split(' ').Where(s => !string.IsNullOrEmpty(s))
                .ToList();

        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("nameTranslations")] public Dictionary<string, string> NameTranslations { get; set; }
        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("descriptionTranslations")] public Dictionary<string, string> DescriptionTranslations { get; set; }
        [JsonProperty("foodValueFat")] public decimal FoodValueFat { get; set; }
        [JsonProperty("foodValueProtein")] public decimal FoodValueProtein { get; set; }
        [JsonProperty("foodValueCarbohydrate")] public decimal FoodValueCarbohydrate { get; set; }
        [JsonProperty("foodValueCaloricity")] public decimal FoodValueCaloricity { get; set; }
        [JsonProperty("price")] public decimal Price { get; set; }
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("scale")] public MenuProductScaleFull Scale { get; set; }
        [JsonProperty("taxPercent")] public decimal? TaxPercent { get; set; }

        /// <summary>
        /// Excluded from JSON; SetProductTax reads it to derive TaxPercent.
        /// </summary>
        [JsonIgnore]
        public ITaxCategory TaxCategory { get; set; }

        [JsonProperty("measuringUnitName")] public string MeasuringUnitName { get; set; }
        /// <summary>
        /// Serialized under "marked"; it also decides which sequence of checks SetAllowedForSale
        /// runs.
        /// </summary>
        [JsonProperty("marked")] public MarkingDishType MarkingDishType { get; set; }
        [JsonProperty("gtin")] public string Gtin { get; set; }

        [JsonProperty("allowedForSale")] public bool AllowedForSale { get; set; }

        [JsonProperty("id")] public Guid Id { get; set; }

        [JsonProperty("media")]
        public Media Media { get; set; } = new Media();

        [JsonProperty("servingWeight")] public double Weight { get; set; }

        [JsonProperty("ageRestricted")] public bool AgeRestricted { get; set; }
        
        /// <summary>
        /// Stays null unless SetAllowedForSale rejects the product, and then names the first check
        /// that failed.
        /// </summary>
        [JsonProperty("stopListLocationReason")]
        public StopListLocationReason? StopListLocationReason { get; set; }

        [JsonProperty("barcodes")]
        public List<string> Barcodes { get; set; } = new List<string>();
        
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; } = new List<Tag>();
        
        /// <summary>
        /// Resolved only on first use, which happens in GetMedia when a product has at least one
        /// URL to download.
        /// </summary>
        private static readonly Lazy<IMediaContentRepositoryService> _mediaContentRepositoryService =
            new Lazy<IMediaContentRepositoryService>(() => DependencyInjectionContainer
                .ResolveService<IMediaContentRepositoryService>());

        /// <summary>
        /// Leaves every property at its default, so Newtonsoft.Json can create instances without
        /// running any menu lookups.
        /// </summary>
        public MenuProductFull()
        {
        }

        // Комбо блюдо
        public MenuProductFull(ProductLanviLor comboProduct, ExternalMenuSettings lanviLorMenu)
        {
            var taxPercent = -1;

            // comboProduct.Id is read with .Value, so the combo must carry an Id.
            Id = comboProduct.Id.Value;
            Name = comboProduct.Name;
            Price = decimal.Zero;
            // Combo availability depends only on schedules; stop lists and marking are not
            // consulted.
            AllowedForSale = IsProductEnabledBySchedules(comboProduct.Id.Value,
                lanviLorMenu?.Schedules?.Where(s => s.IsActive).ToList());
            Media = GetMedia(comboProduct);
            NameTranslations = comboProduct.NameTranslations;
            DescriptionTranslations = comboProduct.DescriptionTranslations;
            Description = comboProduct.Description;
            // The current tick count as text becomes the number and also the combo's only barcode.
            Number = DateTime.Now.Ticks.ToString();
            Barcodes = new List<string> { Number };

            TaxPercent = taxPercent;

            #region Weight

            MeasuringUnitName = string.Empty;

            #endregion

            // Tags come from the combo's own tags followed by its allergen groups.
            Tags = CreateTagsForProduct(comboProduct);
        }

        // Обычное блюдо
        public MenuProductFull(Guid productId, HierarchyMenuItem externalItem, ExternalMenuSettings lanviLorMenu,
            ProductLanviLor externalProduct = null, bool isGetDishRequest = true)
        {
            var product = PluginContext.Operations.GetProductById(productId);

            //Проверка объема вторых драфт-напитков
            ExternalDataMarkingOperationsService.CheckDraftBeerHasValidVolumeForSell(productId);

            // First matches the external item's Id in the main menu, then the gifts menu, then the
            // additional menu; with no externalItem this yields null. lanviLorMenu.Products is
            // read without a null check, so a menu must be passed.
            externalProduct = externalProduct ??
                              (externalItem == null
                                  ? null
                                  : lanviLorMenu.Products.FirstOrDefault(x => x.Id == externalItem.Id) ??
                                    MenuLoader.LanviLorGiftsMenu?.Products?.FirstOrDefault(x => x.Id == externalItem.Id) ??
                                    MenuLoader.LanviLorAdditionalMenu?.Products?.FirstOrDefault(x => x.Id == externalItem.Id));
            
            // find using products ids
            externalProduct = externalProduct ?? lanviLorMenu.Products.FirstOrDefault(x => x.Id == productId) ??
                MenuLoader.LanviLorGiftsMenu?.Products?.FirstOrDefault(x => x.Id == productId) ??
                MenuLoader.LanviLorAdditionalMenu?.Products?.FirstOrDefault(x => x.Id == productId);

            // Set before the scale because its DefaultImage is handed to MenuProductScaleFull;
            // with no external product it is an empty Media.
            Media = GetMedia(externalProduct);
            var externalSizes = externalProduct?.ProductStructure?.Sizes;

            // The copy runs before SetProductTax because that method reads TaxCategory, which this
            // constructor assigns nowhere else; MeasuringUnitName and Description are also later
            // filtered or overridden starting from copied values.
            PropertyCopier<IProduct, MenuProductFull>.Copy(product, this);
            SetProductTax();

            var disabledProductSizes = new List<Guid>();
            disabledProductSizes = PluginContext.Operations
                .TryGetDisabledSizesByProduct(product)
                .Select(p => p.Id).ToList();

            // The template's scale takes precedence over the product's own; with neither, Scale
            // stays null.
            if (product.Template?.Scale != null)
                Scale = new MenuProductScaleFull(product, product.Template.Scale, disabledProductSizes, externalSizes, lanviLorMenu, Media.DefaultImage);
            else if (product.Scale != null)
                Scale = new MenuProductScaleFull(product, product.Scale, disabledProductSizes, externalSizes, lanviLorMenu, Media.DefaultImage);

            // Front barcodes are appended to Barcodes rather than replacing it.
            if (product.BarcodeContainers != null && product.BarcodeContainers.Count > 0)
                Barcodes.AddRange(product.BarcodeContainers.Select(x => x.Barcode));

            Gtin = ExternalDataMarkingOperationsService.TryGetGtinForProduct(productId);

            MarkingDishType = ExternalDataMarkingOperationsService.GetMarkingDishType(productId);

            // Thrown before availability is computed, so this marking type is rejected for any
            // call with isGetDishRequest false.
            if (MarkingDishType.Equals(MarkingDishType.MarkingDrugsPerishable) && !isGetDishRequest)
                throw new ProductWithPermissiveMarkingTypeException(product.Id, product.Name);

            // Must follow the MarkingDishType assignment, since SetAllowedForSale chooses its
            // checks by that value.
            SetAllowedForSale(productId, lanviLorMenu?.Schedules?.Where(s => s.IsActive).ToList());

            #region Weight

            var unitNames =
                FenvoDexPlugin.GlobalSettings.Get<string>(s =>
                    s.IncludedToSendMeasuringUnitNames);

            // The unit name is kept only when the setting is non-empty and contains the name; if
            // the setting holds commas, one trimmed entry must also equal the name exactly. For
            // example, with "kg, pcs" the name "pcs" is kept but "g" is cleared. Without commas,
            // only the substring test applies.
            if (string.IsNullOrEmpty(unitNames) ||
                (unitNames.Contains(',') &&
                 !unitNames.Split(',').ToList().Any(x => x.Trim() == MeasuringUnitName))
                ||
                !unitNames.Contains(MeasuringUnitName))
                MeasuringUnitName = string.Empty;

            #endregion

            // True when any configured tag occurs inside the front product's description or
            // foreign description; an empty tag list always gives false.
            AgeRestricted =
                _adultProductTags.Count != 0 && _adultProductTags.Any(t =>
                    product.Description != null && product.Description.Contains(t) ||
                    product.DescriptionForeign != null && product.DescriptionForeign.Contains(t));

            // Errors while applying external data are logged together with the serialized external
            // product and swallowed, so the object keeps whatever fields were assigned before the
            // failure.
            try
            {
                if (externalProduct != null)
                {
                    Name = externalProduct.Name;
                    NameTranslations = externalProduct.NameTranslations;
                    DescriptionTranslations = externalProduct.DescriptionTranslations;

                    // With TrustPricesFromIiko set, the price is the front price for the default
                    // size in FenvoDexPlugin.PriceCategory at the current time. Otherwise it is
                    // the external product-structure price, falling back to the combo-structure
                    // price.
                    Price =
                        FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.TrustPricesFromIiko)
                            ? PluginContext.Operations
                                .GetPrice(product, product?.Scale?.DefaultSize, FenvoDexPlugin.PriceCategory,
                                    DateTime.Now)
                            : externalProduct.ProductStructure?.Price ?? externalProduct.ComboStructure.Price;

                    // An empty external description keeps the description copied from the front
                    // product.
                    Description = !string.IsNullOrEmpty(externalProduct.Description) 
                        ? externalProduct.Description 
                        : Description;

                    Tags = CreateTagsForProduct(externalProduct);

                    // Weight is copied on every call with isGetDishRequest false; on get-dish
                    // requests, only when WeightAndPieceDishes lists this product with Item2
                    // false.
                    if (!isGetDishRequest || MenuLoader.WeightAndPieceDishes.Any(w => w.Item1 == productId && !w.Item2))
                        Weight = externalProduct.Weight;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info(JsonConvert.SerializeObject(externalProduct));
                PluginContext.Log.Error(
                    $"Got exception in product {externalProduct.Name} {externalProduct.Id}", ex);
            }
        }

        /// <summary>
        /// Own tags come first, then allergen groups, and each is numbered by its position in the
        /// joined sequence: tags [A, B] and allergens [C] give (A,0), (B,1), (C,2). A null product
        /// yields an empty list.
        /// </summary>
        private List<Tag> CreateTagsForProduct(ProductLanviLor productLanviLor)
        {
            var enumerable = productLanviLor?.Tags ?? Enumerable.Empty<Guid>();
            return enumerable.Concat(productLanviLor?.ProductStructure?.AllergenGroups
                    ?? Enumerable.Empty<Guid>())
                .Select((id, index) => new Tag(id, index))
                .ToList();
        }


        /// <summary>
        /// Returns false only when an active schedule for today, or an all-day one, names the
        /// product or its mapped combo id, and no matching schedule's window covers the current
        /// time; in every other case it returns true.
        /// </summary>
        private bool IsProductEnabledBySchedules(Guid productId, List<Schedule> schedules)
        {
            if (schedules == null)
                return true;

            var activeSchedules = schedules.Where(s => s.IsActive).ToList();

            // Если нет активных расписаний - доступен
            if (!activeSchedules.Any())
                return true;

            var now = DateTime.Now;
            var currentTime = now.TimeOfDay;
            var today = now.DayOfWeek;
            var yesterday = now.AddDays(-1).DayOfWeek;

            bool comboMatchesSchedule = false;

            // The id is also mapped through ComboProductIdsByExternalComboIds, so a schedule that
            // names the mapped id applies as well.
            Guid? comboProductId = SSTMenu.ComboProductIdsByExternalComboIds.TryGetValue(productId, out var v) ? (Guid?)v : null;

            foreach (var schedule in activeSchedules)
            {
                // Schedules with AllMenu set are logged and skipped, so they never affect the
                // result.
                if (schedule.AllMenu)
                {
                    PluginContext.Log.Warn(
                        $"Schedule {schedule.Id} {schedule.Name} is not supported, because it is AllMenu=true");
                    continue;
                }

                // Для комбо-блюд проверяем также компоненты
                if (schedule.ExternalProductIds != null &&
                    (schedule.DayOfWeek == today || schedule.DayOfWeek == yesterday || schedule.IsActiveAllDay) &&
                    (schedule.ExternalProductIds.Contains(productId) ||
                     (comboProductId.HasValue && schedule.ExternalProductIds.Contains(comboProductId.Value))))
                {
                    // Only a schedule for today or an all-day one can force false; a schedule
                    // matched only as yesterday's can at most grant availability through its
                    // after-midnight part.
                    var isTodaySchedule = schedule.DayOfWeek == today || schedule.IsActiveAllDay;
                    if (isTodaySchedule)
                        comboMatchesSchedule = true;

                    // Разбираем время
                    if (TimeSpan.TryParseExact(schedule.StartTime, @"hh\:mm\:ss",
                            System.Globalization.CultureInfo.InvariantCulture, out TimeSpan start) &&
                        TimeSpan.TryParseExact(schedule.EndTime, @"hh\:mm\:ss",
                            System.Globalization.CultureInfo.InvariantCulture, out TimeSpan end))
                    {
                        // Если расписание обычное (начало <= конца)
                        if (start <= end)
                        {
                            // Both bounds are inclusive and must parse as hh:mm:ss; a schedule
                            // with an unparsable time still counts toward a false result but never
                            // grants availability. Example for a Monday schedule of
                            // 22:00:00–02:00:00: Monday 23:00 passes the today branch and Tuesday
                            // 01:00 passes the yesterday branch. Tuesday 03:00 matches neither,
                            // and as yesterday's schedule it does not force false.
                            if (isTodaySchedule && currentTime >= start && currentTime <= end)
                                return true; // В пределах расписания
                        }
                        else // Если расписание переходит через полночь
                        {
                            // Расписание на сегодня: часть от начала до полуночи
                            if (schedule.DayOfWeek == today && currentTime >= start)
                                return true;

                            // Расписание на вчера: часть от полуночи до конца
                            if (schedule.DayOfWeek == yesterday && currentTime <= end)
                                return true;
                        }
                    }
                }
            }

            // Если комбо-блюдо входит в активные расписания, но текущее время не попадает
            if (comboMatchesSchedule)
                return false;

            // Если ни одно расписание не касается блюда - доступен по умолчанию
            return true;
        }

        /// <summary>
        /// Marked products check GTIN, sellable volume, stop list and schedule in that order.
        /// Unmarked products check terminal membership and the stop list only when ApplyStopList is
        /// set, then the schedule. The first failure sets AllowedForSale false with its reason and
        /// returns; when every check passes, StopListLocationReason is left untouched.
        /// </summary>
        private void SetAllowedForSale(Guid productId, List<Schedule> schedules)
        {
            // Looks for a stop-list entry that pairs Id with a null size.
            var isProductStopListed = SSTMenu.DisabledProductsWithSizesIds.Contains((Id, null));
            var isProductContains = SSTMenu.AllProductsIds.Contains(productId);
            // Evaluated up front, even when an earlier check ends the method.
            var isSchedulesAllow = IsProductEnabledBySchedules(productId, schedules);

            if (!MarkingDishType.Equals(MarkingDishType.None))
            {
                if (!ExternalDataMarkingOperationsService.IsProductHasValidGtin(productId))
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.MarkingProductInvalidGtinCode;

                    return;
                }

                if (!ExternalDataMarkingOperationsService.IsProductHasValidVolumeForSell(productId))
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.MarkingProductInvalidVolume;
                    
                    return;
                }

                // For marked products, the stop list applies regardless of the ApplyStopList
                // setting.
                if (isProductStopListed)
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.StopListIikoFront;
                    
                    return;
                }
                
                if (!isSchedulesAllow)
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.DisableBySchedule;
                    
                    return;
                }

                AllowedForSale = true;
            }
            else
            {
                var checkStopList = FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.ApplyStopList);
                if (!isProductContains && checkStopList)
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.NotAllowedForSaleOnCurrentTerminal;
                    
                    return;
                }
                
                if (isProductStopListed && checkStopList)
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.StopListIikoFront;

                    return;
                }

                if (!isSchedulesAllow)
                {
                    AllowedForSale = false;
                    
                    StopListLocationReason =
                        Get.KioskData.Enums.StopListLocationReason.DisableBySchedule;

                    return;
                }

                AllowedForSale = true;
            }
        }

        /// <summary>
        /// Downloads happen only for non-empty URLs. A failed picture download merely leaves the
        /// default id null, but a card or menu URL that yields no id turns the whole result into an
        /// empty Media, dropping the other items.
        /// </summary>
        private Media GetMedia(ProductLanviLor externalProduct)
        {
            if (externalProduct == null)
                return new Media();

            Guid? defaultMediaContentGuid = null;

            if (!string.IsNullOrEmpty(externalProduct.ExternalPictureUrl))
                defaultMediaContentGuid = _mediaContentRepositoryService.Value.DownloadExternalMedia(
                    externalProduct.ExternalPictureUrl);

            Get.KioskData.DTOs.Media.MediaContent cardMedia = null;
            Get.KioskData.DTOs.Media.MediaContent menuMedia = null;

            if (!string.IsNullOrEmpty(externalProduct.MediaInfo?.CardMediaUrl))
            {
                var cardMediaContentGuid = _mediaContentRepositoryService.Value.DownloadExternalMedia(
                    externalProduct.MediaInfo?.CardMediaUrl);

                if (!cardMediaContentGuid.HasValue)
                    return new Media();

                // Marked as Video or Image according to IsVideo on the card URL.
                cardMedia = new Get.KioskData.DTOs.Media.MediaContent(
                    cardMediaContentGuid.Value,
                    _mediaContentRepositoryService.Value
                            .IsVideo(externalProduct.MediaInfo?.CardMediaUrl)
                        ? Get.KioskData.DTOs.Media.MediaType.Video
                        : Get.KioskData.DTOs.Media.MediaType.Image);
            }

            if (!string.IsNullOrEmpty(externalProduct.MediaInfo?.MenuMediaUrl))
            {
                var menuMediaContentGuid = _mediaContentRepositoryService.Value.DownloadExternalMedia(
                    externalProduct.MediaInfo?.MenuMediaUrl);

                if (!menuMediaContentGuid.HasValue)
                    return new Media();

                menuMedia = new Get.KioskData.DTOs.Media.MediaContent(
                    menuMediaContentGuid.Value,
                    _mediaContentRepositoryService.Value
                            .IsVideo(externalProduct.MediaInfo?.MenuMediaUrl)
                        ? Get.KioskData.DTOs.Media.MediaType.Video
                        : Get.KioskData.DTOs.Media.MediaType.Image);
            }

            // Arguments go in the order default id, menu media, card media.
            return new Media(defaultMediaContentGuid, menuMedia, cardMedia);
        }

        /// <summary>
        /// -1 marks "no tax". IgnoreProductsTax forces DefaultProductTax for every product.
        /// Otherwise a product with a tax category gets its VAT percent. A product without a
        /// category gets 0 when UseZeroValueForProductWithoutTax is set, otherwise -1.
        /// </summary>
        private void SetProductTax()
        {
            var defaultTax = FenvoDexPlugin.GlobalSettings.Get<decimal>(s => s.DefaultProductTax);

            if (FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.IgnoreProductsTax))
            {
                TaxPercent = -1;
                TaxPercent = defaultTax;
                return;
            }

            if (TaxCategory != null)
                TaxPercent = TaxCategory.VatPercent;
            else
                TaxPercent = FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.UseZeroValueForProductWithoutTax)
                    ? 0
                    : -1;
        }

        /// <summary>
        /// Compares id, texts, nutrition values, price, number, tax, unit and availability. Scale
        /// and Media use ==, which compares references unless those types overload it. Tags,
        /// barcodes, translations, weight, GTIN and marking type are not compared, and any
        /// exception yields false.
        /// </summary>
        [SuppressMessage("ReSharper", "BaseObjectEqualsIsObjectEquals")]
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;

                var product = obj as MenuProductFull;
                if (product == null)
                    return false;

                return Id == product.Id && Name == product.Name &&
                       Description == product.Description &&
                       FoodValueFat == product.FoodValueFat &&
                       FoodValueProtein == product.FoodValueProtein &&
                       FoodValueCarbohydrate == product.FoodValueCarbohydrate &&
                       FoodValueCaloricity == product.FoodValueCaloricity && Price == product.Price &&
                       Number == product.Number && Scale == product.Scale && TaxPercent == product.TaxPercent &&
                       MeasuringUnitName == product.MeasuringUnitName &&
                       AllowedForSale == product.AllowedForSale && Media == product.Media;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A name and id pair serialized under "name" and "id".
        /// </summary>
        public class ProductCategory
        {
            [JsonProperty("name")] public string Name { get; set; }

            [JsonProperty("id")] public Guid Id { get; set; }
        }
    }
}
