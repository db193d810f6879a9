/*
 * Makes a JSON-serializable snapshot of a point-of-sale product by copying its properties into
 * public fields with explicit JSON names. GetProductsInfo maps a whole product list, and the
 * constructor does the work for each item. Some fields are set to fixed values instead of being
 * read from the product. TaxCategory declares the shape of a tax category, but in the shown code
 * it is only ever assigned null.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class ProductInfo
    {
        [JsonProperty("Id")]
        public Guid Id;

        [JsonProperty("Name")]
        public string Name;

        [JsonProperty("FullName")]
        public string FullName;

        [JsonProperty("Description")]
        public string Description;

        [JsonProperty("ForeignName")]
        public string ForeignName;

        [JsonProperty("DescriptionForeign")]
        public string DescriptionForeign;

        [JsonProperty("KitchenName")]
        public string KitchenName;

        [JsonProperty("FoodValueFat")]
        public decimal FoodValueFat;

        [JsonProperty("FoodValueProtein")]
        public decimal FoodValueProtein;

        [JsonProperty("FoodValueCarbohydrate")]
        public decimal FoodValueCarbohydrate;

        [JsonProperty("FoodValueCaloricity")]
        public decimal FoodValueCaloricity;

        [JsonProperty("Price")]
        public decimal Price;

        [JsonProperty("CanSetOpenPrice")]
        public bool CanSetOpenPrice;

        [JsonProperty("DefaultCourse")]
        public OrderItemCourse DefaultCourse;

        [JsonProperty("Type")]
        public ProductType Type;

        /// <summary>
        /// This field and the other interface-typed fields (Scale, Template, BarcodeContainers)
        /// hold the objects the product returned. Json.NET serializes them by their runtime type's
        /// members.
        /// </summary>
        [JsonProperty("Category")]
        public IProductCategory Category;

        [JsonProperty("IsActive")]
        public bool IsActive;

        [JsonProperty("MenuIndex")]
        public int MenuIndex;

        [JsonProperty("Number")]
        public string Number;

        [JsonProperty("ExpirationTime")]
        public TimeSpan? ExpirationTime;

        [JsonProperty("Scale")]
        public IProductScale Scale;

        [JsonProperty("Template")]
        public ICompoundItemTemplate Template;

        [JsonProperty("MeasuringUnitName")]
        public string MeasuringUnitName;

        [JsonProperty("RateSchedule")]
        public RateSchedule RateSchedule;

        /// <summary>
        /// Both color fields use System.Drawing.Color and stay null when the product sets no color.
        /// </summary>
        [JsonProperty("BackgroundColor")]
        public Color? BackgroundColor;

        [JsonProperty("FontColor")]
        public Color? FontColor;

        [JsonProperty("FastCode")]
        public string FastCode;

        [JsonProperty("HasMenuImage")]
        public bool HasMenuImage;

        [JsonProperty("ImmediateCookingStart")]
        public bool ImmediateCookingStart;

        [JsonProperty("BarcodeContainers")]
        public IReadOnlyList<IBarcodeContainer> BarcodeContainers;

        [JsonProperty("TaxCategory")]
        public TaxCategory TaxCategory;

        [JsonProperty("OuterEconomicActivityNomenclatureCode")]
        public object OuterEconomicActivityNomenclatureCode; //сейчас возвращается null

        [JsonProperty("UseBalanceForSell")]
        public bool UseBalanceForSell;

        [JsonProperty("ProductTags")]
        public List<object> ProductTags; //сейчас возвращается null

        /// <summary>
        /// Copies each listed IProduct property into the field of the same name. Reference values
        /// such as Category and Scale are stored as the objects the product returned.
        /// </summary>
        public ProductInfo(IProduct product)
        {
            Id = product.Id;
            Name = product.Name;
            FullName = product.FullName;
            Description = product.Description;
            ForeignName = product.ForeignName;
            DescriptionForeign = product.DescriptionForeign;
            KitchenName = product.KitchenName;
            FoodValueFat = product.FoodValueFat;
            FoodValueProtein = product.FoodValueProtein;
            FoodValueCarbohydrate = product.FoodValueCarbohydrate;
            FoodValueCaloricity = product.FoodValueCaloricity;
            Price = product.Price;
            CanSetOpenPrice = product.CanSetOpenPrice;
            DefaultCourse = product.DefaultCourse;
            Type = product.Type;
            Category = product.Category;
            IsActive = product.IsActive;
            MenuIndex = product.MenuIndex;
            Number = product.Number;
            ExpirationTime = product.ExpirationTime;
            Scale = product.Scale;
            Template = product.Template;
            MeasuringUnitName = product.MeasuringUnitName;
            RateSchedule = product.RateSchedule;
            BackgroundColor = product.BackgroundColor;
            FontColor = product.FontColor;
            FastCode = product.FastCode;
            HasMenuImage = product.HasMenuImage;
            ImmediateCookingStart = product.ImmediateCookingStart;
            BarcodeContainers = product.BarcodeContainers;
            // These four fields are not read from the product: TaxCategory and ProductTags are
            // always null, and UseBalanceForSell is always false.
            TaxCategory = null;
            this.OuterEconomicActivityNomenclatureCode = null;
            UseBalanceForSell = false;
            ProductTags = null;
        }

        /// <summary>
        /// Builds one ProductInfo per product, in input order. An empty list gives an empty result,
        /// and a null list throws a NullReferenceException at the foreach.
        /// </summary>
        public static List<ProductInfo> GetProductsInfo(IReadOnlyList<IProduct> products)
        {
            List<ProductInfo> productInfos = new List<ProductInfo>();
            foreach (var prod in products)
                productInfos.Add(new ProductInfo(prod));
            return productInfos;
        }
    }

    /// <summary>
    /// VatPercent is a double here, unlike the decimal amounts used elsewhere.
    /// </summary>
    public class TaxCategory
    {
        [JsonProperty("Id")]
        public string Id;

        [JsonProperty("Name")]
        public string Name;

        [JsonProperty("VatPercent")]
        public double VatPercent;

        [JsonProperty("IsCalculated")]
        public bool IsCalculated;
    }
}
