/*
 * Copies a menu product's properties into a flat object whose fields carry explicit JSON names, so
 * it can be serialized with Newtonsoft. The constructor reads each field from the product except
 * the tax category, the economic activity code, UseBalanceForSell and ProductTags, which it fixes
 * to null or false. GetProductsInfo maps a whole list. TaxCategory is a local JSON shape for that
 * one field.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SymeVo.Sydafen.DTOs;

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
    /// Category, Scale, Template and BarcodeContainers are typed as interfaces. Newtonsoft writes
    /// whatever objects the product returns, but reading JSON back into these fields needs a
    /// converter, because an interface cannot be instantiated.
    /// </summary>
    [JsonProperty("Category")]
    public IProductCategory Category;

    [JsonProperty("IsActive")]
    public bool IsActive;

    [JsonProperty("MenuIndex")]
    public int MenuIndex;

    [JsonProperty("Number")]
    public string Number;

    /// <summary>
    /// Newtonsoft writes a TimeSpan in its standard string form, for example 00:30:00 for half an
    /// hour.
    /// </summary>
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
    public object OuterEconomicActivityNomenclatureCode;

    [JsonProperty("UseBalanceForSell")]
    public bool UseBalanceForSell;

    [JsonProperty("ProductTags")]
    public List<object> ProductTags;

    /// <summary>
    /// A null product throws NullReferenceException at the first read.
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
        // These four are not read from the product. A freshly built object therefore has no tax
        // category, no economic activity code, no tags and UseBalanceForSell set to false.
        TaxCategory = null;
        OuterEconomicActivityNomenclatureCode = null;
        UseBalanceForSell = false;
        ProductTags = null;
    }

    /// <summary>
    /// Builds one ProductInfo per product in input order. An empty list gives an empty result, and
    /// a null list throws when enumerated.
    /// </summary>
    public static List<ProductInfo> GetProductsInfo(IReadOnlyList<IProduct> products)
    {
        var productsInfo = new List<ProductInfo>();
        foreach (var product in products)
        {
            productsInfo.Add(new ProductInfo(product));
        }
        return productsInfo;
    }
}

/// <summary>
/// JSON shape for a tax category with a double VAT percent; ProductInfo's constructor leaves its
/// field of this type null.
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
