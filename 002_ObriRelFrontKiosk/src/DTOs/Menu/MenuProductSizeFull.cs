/*
 * Builds one size entry for the kiosk menu from a register size and, when present, its external
 * size record, choosing its display name, visibility, sale permission, picture and price. Settings
 * in FenvoDexPlugin.GlobalSettings decide whether kitchen names are used, which sizes are
 * prohibited, and whether the price comes from the external record or the register. A draft-beer
 * coefficient may then scale the price. Any pricing failure is logged and leaves the size
 * unsellable instead of throwing out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.Enums;
using Get.KioskData.DTOs.Media;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using Newtonsoft.Json;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Converters;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class MenuProductSizeFull
    {
        #region [ properties ]

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }
        
        [JsonProperty("price")]
        public decimal Price { get; set; }
        
        [JsonProperty("hideInProduct")]
        public bool HideInProduct { get; set; }
        
        [JsonProperty("allowedForSale")]
        public bool AllowedForSale { get; set; }

        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("servingWeight")]
        public double Weight { get; set; }

        #endregion

        #region [ media ]

        [JsonProperty("media")]
        public Media Media { get; set; } = new Media();
        /// <summary>
        /// Resolved from the container on first use and shared by all instances.
        /// </summary>
        private static readonly Lazy<IMediaContentRepositoryService> _mediaContentRepositoryService = new Lazy<IMediaContentRepositoryService>(() => DependencyInjectionContainer.ResolveService<IMediaContentRepositoryService>());
        #endregion

        public MenuProductSizeFull()
        {
        }

        /// <summary>
        /// lanviLorSize may be null; lanviLorMenu is only read when lanviLorSize has a SizeId.
        /// productImageId is the fallback picture.
        /// </summary>
        public MenuProductSizeFull(IProduct product, IProductSize size, SizeLanviLor lanviLorSize, ExternalMenuSettings lanviLorMenu, Guid? productImageId)
        {
            // The condition is true when lanviLorSize is null (the null from ?. falls through to
            // true) or has no SizeId, which gives no info. Otherwise the external menu size with
            // the same SizeId is looked up, and that lookup may still return null.
            var lanviLorSizeInfo = !lanviLorSize?.SizeId.HasValue ?? true
                ? null
                : lanviLorMenu.Sizes.FirstOrDefault(s => s.SizeId.HasValue && s.SizeId == lanviLorSize.SizeId);

       
            Id = size.Id;
            // Precedence: the kitchen name if the setting is on, else the external name when one
            // was found, else the register name.
            Name = FenvoDexPlugin.GlobalSettings.Get(_ => _.UseKitchenSizeNames)
                ? size.KitchenName
                : lanviLorSizeInfo != null ? lanviLorSizeInfo.Name : size.Name;

            MenuIndex = size.MenuIndex;
           
            NameTranslations = lanviLorSizeInfo?.NameTranslations;
            
            Weight = lanviLorSize?.Weight ?? 0;

            // Dishes always show the size and gate its sale, while other products are always
            // sellable but hide the size. In both cases the size affected is one listed in
            // ProhibitedSizes or marked IsHidden externally.
            if (product.Type == ProductType.Dish)
            {
                this.HideInProduct = false;

                if (FenvoDexPlugin.GlobalSettings.Get(_ => _.ProhibitedSizes).Contains(size.Id) || lanviLorSize is { IsHidden: true })
                {
                    this.AllowedForSale = false;
                }
                else
                {
                    this.AllowedForSale = true;
                }
            }
            else
            {
              
                this.AllowedForSale = true;

                if (FenvoDexPlugin.GlobalSettings.Get(_ => _.ProhibitedSizes).Contains(size.Id) || lanviLorSize is { IsHidden: true })
                {
                    this.HideInProduct = true;
                }
                else
                {
                    this.HideInProduct = false;
                }
            }

            // An external picture is downloaded and a null result leaves Media without content;
            // with no URL the product's picture is used.
            if (!string.IsNullOrEmpty(lanviLorSize?.ExternalPictureUrl))
            {
                var result = _mediaContentRepositoryService.Value.DownloadExternalMedia(lanviLorSize.ExternalPictureUrl);

                Media = new Media(result, null,
                    result == null ? null : new MediaContent(result.Value, MediaType.Image));
            }
            else
            {
                Media = new Media(productImageId, null,
                    productImageId == null
                        ? null
                        : new MediaContent(productImageId.Value, MediaType.Image));
            }

            try
            {
                // Price is still its default 0 here, so this test amounts to an external price
                // above 0: 150 passes, while 0 falls through to the register price.
                if (lanviLorSize != null && Price != lanviLorSize.Price && lanviLorSize.Price > 0)
                {
                    // If flag is set to false, we are getting the price from scheduler task, which is pulling from origin nomenclature. It's working, otherwise getting from the register.
                    if (!FenvoDexPlugin.GlobalSettings.Get(x => x.TrustPricesFromIiko))
                    {
                        Price = lanviLorSize.Price;
                    }
                    else
                    {
                        Price = PluginContext.Operations.GetPrice(product, size, FenvoDexPlugin.PriceCategory, DateTime.Now);
                    }
                }
                else
                {
                    Price = PluginContext.Operations.GetPrice(product, size, FenvoDexPlugin.PriceCategory, DateTime.Now);
                }

                // Применяем коэффициент только если товар - это разливные пиво
                if (ExternalDataMarkingOperationsService.TryGetDraftBeerPriceFromIikoAlcoPlugin(product.Id,
                        size, out var coefficient))
                {
                    PluginContext.Log.Info(
                        $"Product id:{product.Id} name:{product.Name} is draft beer from iiko plugin trying to change price for size id:{size.Id} name:{size.Name}, coefficient is {coefficient}");

                    // For example, a price of 300 with a coefficient of 0.5 becomes 150.
                    Price *= coefficient;
                }
            }
            catch (Exception e)
            {
                // Any exception from the price lookups or the coefficient check lands here; Price
                // keeps whatever was set before the throw.
                PluginContext.Log.Error("Got error while getting price for product size", e);
                this.AllowedForSale = false;
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;

                var productSize = obj as MenuProductSizeFull;

                if (productSize == null) return false;

                // Only Id, MenuIndex, Price and Name take part; visibility, the sale flag, media,
                // weight and translations are ignored.
                return this.Id == productSize.Id &&
                       this.MenuIndex == productSize.MenuIndex &&
                       this.Price == productSize.Price &&
                       this.Name == productSize.Name;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
