/*
 * Builds the kiosk JSON form of a product's size scale. Each register size becomes a
 * MenuProductSizeFull paired with its external size record, then sizes disabled by SSTMenu or by
 * the register are made unsellable, and translations are taken from the external menu. The
 * constructor also writes into the shared external objects: it flags external sizes that match no
 * register size and sets the product structure's default size, so callers see those changes after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using ObriRel.Front.Kiosk.Converters;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class MenuProductScaleFull
    {
        #region [ properties ]

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("defaultSize")]
        public Guid? DefaultSize { get; set; }
        
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("sizes")]
        public List<MenuProductSizeFull> Sizes { get; set; }

        [JsonProperty("hideImage")]
        public bool HideImage { get; set; }
        
        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        #endregion

        public MenuProductScaleFull()
        {

        }

        /// <summary>
        /// lanviLorSizes may be null, but lanviLorMenu is read without a check and must be
        /// non-null.
        /// </summary>
        public MenuProductScaleFull(IProduct product, IProductScale scale, List<Guid> disabledProductSizes, List<SizeLanviLor> lanviLorSizes, ExternalMenuSettings lanviLorMenu, Guid? imageId)
        {
            this.Id = scale.Id;
            this.Name = scale.Name;

            var sizes = PluginContext.Operations.GetProductScaleSizes(scale);

            // The scale's default is kept only if the register returns a size with that Id, so
            // DefaultSize, when set, always names an entry in Sizes.
            if (scale.DefaultSize != null && sizes.Any(s => s.Id == scale.DefaultSize.Id))
            {
                DefaultSize = scale.DefaultSize.Id;
            }
            
            Sizes = new List<MenuProductSizeFull>();
            
            foreach (var size in sizes)
            {
                var hubSize =  lanviLorSizes?.FirstOrDefault(x => x.SizeId == size.Id);
                
                var completeSize = new MenuProductSizeFull(product, size, hubSize, lanviLorMenu, imageId);
                
                var notAllowedSizes =  PluginContext.Operations.GetDisabledSizesByProduct(product);

                // The size stays in the list but is made unsellable when the (product, size) pair
                // is in SSTMenu's disabled set or the register lists it as disabled for this
                // product, overriding the choice made by the size constructor.
                if (SSTMenu.DisabledProductsWithSizesIds.Contains((product.Id, size.Id)) || notAllowedSizes.Any(s => s.Id == size.Id))
                {
                    PluginContext.Log.Warn(
                        $"Product '{product.Name}'({product.Id}) of size '{size.Name}'({size.Id}) is hidden because it is in DisabledProductsWithSizesIds or returned from GetDisabledSizesByProduct");
                    
                    completeSize.AllowedForSale = false;
                }
                
                Sizes.Add(completeSize);
            }

            if (lanviLorSizes is not null)
            {
                // External sizes with no register size of the same Id get IsBug set; the flag
                // lands on the caller's objects.
                foreach (var hubSize in lanviLorSizes)
                {
                    if (!this.Sizes.Any(x => x.Id == hubSize.SizeId))
                    {
                        hubSize.IsBug = true;
                    }
                }
            }

            // A dish whose sizes are all hidden gets one shown again: the default, or else the
            // first. The default lookup cannot fail because DefaultSize only names a listed size.
            if (product.Type == ProductType.Dish && Sizes.Count > 0)
            {
                if (Sizes.All(s => s.HideInProduct))
                {
                    if (DefaultSize is not null)
                    {
                        Sizes.First(s => s.Id == DefaultSize).HideInProduct = false;
                    }
                    else
                    {
                        Sizes.First().HideInProduct = false;
                    }
                }
            }
            
            var productLanviLor = lanviLorMenu.Products.FirstOrDefault(p => p.Id == product.Id);

            // Without an external product entry, HideImage stays false and NameTranslations stays
            // null.
            if (productLanviLor is null)
            {
                return;
            }

            productLanviLor.ProductStructure.DefaultSizeId = DefaultSize;

            HideImage = productLanviLor.HideSizesImages;
            
            // Scale translations come from the external scale whose ScaleId equals the product's
            // SizeScaleId; with no SizeScaleId the predicate is false for every scale and the
            // method returns early.
            var lanviLorScale = lanviLorMenu.Scales
                .FirstOrDefault(s => productLanviLor.ProductStructure.SizeScaleId.HasValue && s.ScaleId.Equals(productLanviLor.ProductStructure.SizeScaleId.Value));

            if (lanviLorScale is null)
            {
                return;
            }

            NameTranslations = lanviLorScale.NameTranslations;
        }
        
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;

                var productSize = obj as MenuProductScaleFull;

                if (productSize == null) return false;

                // Equality covers Id, DefaultSize, Sizes and Name only; HideImage and
                // NameTranslations are not compared.
                return Id == productSize.Id && DefaultSize == productSize.DefaultSize && Sizes == productSize.Sizes &&
                       Name == productSize.Name;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
