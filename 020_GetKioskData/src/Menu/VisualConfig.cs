/*
 * Holds a kiosk's visual settings (rotation, currency labels, layout theme, language, colour
 * palette and per-page text) and supplies built-in dark and light palettes plus the palette keys
 * each layout accepts. Equals compares a subset of fields and hands the palette check to
 * CompareDictionary, turning any exception into false. SSTConfig.Equals relies on it to compare
 * its VisualConfig. The palette properties build new dictionaries on every read, while
 * LayoutPaletteOptions is one static dictionary shared by all callers. Salmon and Franklin have
 * empty palettes and no options.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Get.KioskData.DTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// Визуальные настройки
    /// </summary>
    public class VisualConfig
    {
        /// <summary>
        /// Визуальные настройки
        /// </summary>
        public VisualConfig()
        {
            // Only PagesText is set here. ColorPalette gets an empty dictionary from its
            // initializer, and Language stays null until it is assigned or deserialized.
            PagesText = new Dictionary<Page, PageText>();
            
        }
        /// <summary>
        /// Угол поворота экрана
        /// </summary>
        [JsonProperty("rotation")]
        public int Rotation { get; set; }
        
        /// <summary>
        /// Символ валюты
        /// </summary>
        [JsonProperty("currencySymbol")]
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// CurrencyLabel is serialized as currencyLabel, and Equals compares it by string value.
        /// </summary>
        [JsonProperty("currencyLabel")]
        public string CurrencyLabel { get; set; }
        [JsonProperty("currencyName")]
        public string CurrencyName { get; set; }
        [JsonProperty("currencyFullLabel")]
        public string CurrencyFullLabel { get; set; }
        /// <summary>
        /// KopeckLabel is serialized as kopeckLabel, and Equals compares it.
        /// </summary>
        [JsonProperty("kopeckLabel")]
        public string KopeckLabel { get; set; }
        /// <summary>
        /// Светлая или тёмная тема
        /// </summary>
        [JsonProperty("layout")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LayoutType Layout { get; set; }
        
        /// <summary>
        /// Доступные языки
        /// </summary>
        [JsonProperty("language")]
        public Language Language { get; set; }
        
        /// <summary>
        /// Выбранные цвета для макета
        /// </summary>
        [JsonProperty("colorPalette")]
        public Dictionary<string, string> ColorPalette  = new Dictionary<string, string>();
        
        /// <summary>
        /// Кастомный текст для страницы
        /// </summary>
        [JsonProperty("text")]
        public Dictionary<Page, PageText> PagesText { get; set; }
        
        /// <summary>
        /// Равны ли объекты
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Any exception raised during the comparisons makes the objects unequal instead of
            // reaching the caller. An example is a palette key that the other config lacks, which
            // CompareDictionary looks up.
            try
            {
                // A null argument, or one that is not a VisualConfig, is never equal.
                if (obj == null) return false;
                var config = obj as VisualConfig;
                if (config == null)
                    return false;

                // Each field is compared on its own first. String == compares values ordinally, so
                // null equals only null, and "RUB" differs from "rub".
                var rotationEquals = Rotation == config.Rotation;
                var currencyEquals = CurrencySymbol == config.CurrencySymbol;
                var currencyNameEquals = CurrencyName == config.CurrencyName;
                var currencyLabelEquals = CurrencyLabel == config.CurrencyLabel;
                var currencyFullLabelEquals = CurrencyFullLabel == config.CurrencyFullLabel;
                var kopeckLabelEquals = KopeckLabel == config.KopeckLabel;
                // The Layout enum is compared by value, so a theme change alone makes the configs
                // unequal.
                var layoutEquals = Layout == config.Layout;
                // Both layouts are passed in because CompareDictionary returns false when they
                // differ. A different Layout therefore fails here as well as in layoutEquals.
                var colorPalettesEquals = CompareDictionary(Layout, config.Layout, ColorPalette, config.ColorPalette);

                    // The result combines rotation, symbol, label, full label, kopeck label,
                    // layout and palette. Language and PagesText take no part, so configs that
                    // differ only there compare equal.
                    return rotationEquals && currencyEquals && currencyLabelEquals && currencyFullLabelEquals  && kopeckLabelEquals && layoutEquals && colorPalettesEquals;
            }
            catch (Exception e)
            {
                // A comparison error looks to callers such as SSTConfig.Equals the same as a real
                // difference.
                return false;
            }
        }

        
        /// <summary>
        /// Built-in dark palettes by layout. Basic uses general keys such as accent, background and
        /// the surface, primary and secondary families. Gloss uses component keys such as
        /// cardBackground and cancelButton. Salmon and Franklin map to empty dictionaries.
        /// </summary>
        public static Dictionary<LayoutType, Dictionary<string, string>> DarkPallets
        {
            get
            {
                // The getter builds a new dictionary tree on every read, so a caller may edit the
                // result without changing what the next caller gets. Each read in a loop allocates
                // again.
                return new Dictionary<LayoutType, Dictionary<string, string>>
                {
                    {
                        LayoutType.Basic,
                        new Dictionary<string, string>
                        {
                            {"accent", "#5bbb16"},
                            {"background", "#121212"},
                            {"backgroundOn", "#E6E1E5"},
                            {"surfaceLowest", "#0F0D13"},
                            {"surfaceLow", "#1D1B20"},
                            {"surface", "#211F26"},
                            {"surfaceHigh", "#2B2930"},
                            {"surfaceHighest", "#36343B"},
                            {"surfaceOn", "#E6E1E5"},
                            {"surfaceVariant", "#49454F"},
                            {"surfaceVariantOn", "#CAC4D0"},
                            {"primary", "#D0BCFF"},
                            {"primaryOn", "#381E72"},
                            {"primaryContainer", "#4F378B"},
                            {"primaryContainerOn", "#EADDFF"},
                            {"secondary", "#CCC2DC"},
                            {"secondaryOn", "#332D41"},
                            {"secondaryContainer", "#4A4458"},
                            {"secondaryContainerOn", "#E8DEF8"}
                        }
                    },
                    {
                        LayoutType.Salmon,
                        new Dictionary<string, string>
                        {
                        }
                    },
                    {
                        LayoutType.Franklin,
                        new Dictionary<string, string>
                        {
                        }
                    },
                    {
                        LayoutType.Gloss,
                        new Dictionary<string, string>
                        {
                         {"cardBackground","#809D9D9D"},
                        {"cardText","#FFFFFF"},
                        {"backgroundColor","#FF4F4F4F"},
                        {"textColor","#FFFFFFFF"},
                        {"acceptButton","#FF308043"},
                        {"blurBackground","#40949494"},
                        {"blurBackgroundSub","#40000000"},
                        {"animatedTextColor","#FFFFFFFF"},
                        {"animatedTextBackground","#33000000"},
                        {"skipButton","#FF9D9D9D"},
                        {"cartProductBackground","#404040"},
                        {"cartProductButtonColor","#444444"},
                        {"packageViewBackground","#4E4E4E"},
                        {"packageBackground","#33000000"},
                        { "cancelButton","#D33B4A"},
                        { "warnColor","#FBFF00"},
                        { "productViewGradient","#4e4e4e"},
                        { "modifierText","#FFFFFF"},
                        { "modifierActiveText","#FFFFFF"},
                        { "sizeSelectorBackground","#33000000"},
                        { "sizeSelector","#00FFFFFF"},
                        { "sizeSelectorText","#FFFFFF"},
                        { "modifierButton","#00FFFFFF"},
                        { "modifierButtonActive","#FFFFFF"},
                        { "modifierButtonText","#FFFFFF"},
                        { "modifierButtonTextActive","#000000"},
                        { "cardProductText","#FFFFFF"},
                        { "cartOrderTypeButton","#FFFFFF"},
                        { "cartOrderTypeText","#4E4E4E"},
                        { "cartCouponButton","#FFFFFF"},
                        { "cartCouponButtonText","#242424"},
                        { "productViewInfoGradient","#4e4e4ecc"},
                        { "infoPanelBackground","#4e4e4e80"},
                        { "backButton","#000000"},
                        { "backButtonIcon","#FFFFFF"},
                        { "menuCategoryText","#FFFFFF"},
                        { "emptyCartButtonText","#4E4E4E"},
                        { "sizeSelectorTextBackground","#00FFFFFF"},
                        }
                    },
                };
            }
        }
        /// <summary>
        /// Light counterparts: the Basic and Gloss entries have the same key sets as in
        /// DarkPallets, and several values differ, for example background and backgroundColor.
        /// Salmon and Franklin are again empty.
        /// </summary>
        public static Dictionary<LayoutType, Dictionary<string, string>> LightPallets
        {
            get
            {
                // As with DarkPallets, every read returns a new dictionary tree.
                return new Dictionary<LayoutType, Dictionary<string, string>>
                {
                    {
                        LayoutType.Basic,
                        new Dictionary<string, string>()
                        {
                            {"accent", "#5bbb16"},
                            {"background", "#FFFBFE"},
                            {"backgroundOn", "#1C1B1F"},
                            {"surfaceLowest", "#FFFFFF"},
                            {"surfaceLow", "#F7F2FA"},
                            {"surface", "#F3EDF7"},
                            {"surfaceHigh", "#ECE6F0"},
                            {"surfaceHighest", "#E6E0E9"},
                            {"surfaceOn", "#1C1B1F"},
                            {"surfaceVariant", "#E7E0EC"},
                            {"surfaceVariantOn", "#49454F"},
                            {"primary", "#6750A4"},
                            {"primaryOn", "#FFFFFF"},
                            {"primaryContainer", "#EADDFF"},
                            {"primaryContainerOn", "#21005D"},
                            {"secondary", "#625B71"},
                            {"secondaryOn", "#FFFFFF"},
                            {"secondaryContainer", "#E8DEF8"},
                            {"secondaryContainerOn", "#1D192B"}
                        }
                    },
                    {LayoutType.Salmon, new Dictionary<string, string>()},
                    {LayoutType.Franklin, new Dictionary<string, string>()},
                    {
                        LayoutType.Gloss,
                        new Dictionary<string, string>
                        {
                        {"cardBackground","#809D9D9D"},
                        {"cardText","#FFFFFF"},
                        {"backgroundColor","#FFECECEC"},
                        {"textColor","#FF4E4E4E"},
                        {"acceptButton","#FF308043"},
                        {"blurBackground","#804E4E4E"},
                        {"blurBackgroundSub","#A6000000"},
                        {"animatedTextColor","#FFFFFFFF"},
                        {"animatedTextBackground","#33000000"},
                        {"skipButton","#FF9D9D9D"},
                        {"cartProductBackground","#C0FFFFFF"},
                        {"cartProductButtonColor","#FFFFFF"},
                        {"packageViewBackground","#ECECEC"},
                        {"packageBackground","#808080"},
                        { "cancelButton","#D33B4A"},
                        { "warnColor","#FBFF00"},
                        { "productViewGradient","#4e4e4e"},
                        { "modifierText","#FFFFFF"},
                        { "modifierActiveText","#FFFFFF"},
                        { "sizeSelectorBackground","#33000000"},
                        { "sizeSelector","#00FFFFFF"},
                        { "sizeSelectorText","#FFFFFF"},
                        { "modifierButton","#00FFFFFF"},
                        { "modifierButtonActive","#FFFFFF"},
                        { "modifierButtonText","#FFFFFF"},
                        { "modifierButtonTextActive","#000000"},
                        { "cardProductText","#FFFFFF"},
                        { "cartOrderTypeButton","#FFFFFF"},
                        { "cartOrderTypeText","#4E4E4E"},
                        { "cartCouponButton","#FFFFFF"},
                        { "cartCouponButtonText","#242424"},
                        { "productViewInfoGradient","#4e4e4ecc"},
                        { "infoPanelBackground","#4e4e4e80"},
                        { "backButton","#000000"},
                        { "backButtonIcon","#FFFFFF"},
                        { "menuCategoryText","#FFFFFF"},
                        { "emptyCartButtonText","#4E4E4E"},
                        { "sizeSelectorTextBackground","#00FFFFFF"},
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Lists the palette keys each layout accepts. For Basic and Gloss they match the keys of
        /// both built-in palettes, with Basic in a different order. This is a static field holding
        /// one mutable dictionary, so any change made through it is seen by every user of the
        /// class, unlike the palette properties.
        /// </summary>
        public static Dictionary<LayoutType, List<string>> LayoutPaletteOptions = new Dictionary<LayoutType, List<string>>
        {
            {
                LayoutType.Basic,
                new List<string>()
                {
                    "background",
                    "backgroundOn",
                    "accent",
                    "surfaceLowest",
                    "surfaceLow",
                    "surface",
                    "surfaceHigh",
                    "surfaceHighest",
                    "surfaceOn",
                    "surfaceVariant",
                    "surfaceVariantOn",
                    "primary",
                    "primaryOn",
                    "primaryContainer",
                    "primaryContainerOn",
                    "secondary",
                    "secondaryOn",
                    "secondaryContainer",
                    "secondaryContainerOn"
                }
            },
            {LayoutType.Salmon, new List<string>()},
            {LayoutType.Franklin, new List<string>()},
            {
                LayoutType.Gloss,
                new List<string>()
                {
                    "cardBackground",
                        "cardText",
                        "backgroundColor",
                        "textColor",
                        "acceptButton",
                        "blurBackground",
                        "blurBackgroundSub",
                        "animatedTextColor",
                        "animatedTextBackground",
                        "skipButton",
                        "cartProductBackground",
                        "cartProductButtonColor",
                        "packageViewBackground",
                        "packageBackground",
                        "cancelButton",
                        "warnColor",
                        "productViewGradient",
                        "modifierText",
                        "modifierActiveText",
                        "sizeSelectorBackground",
                        "sizeSelector",
                        "sizeSelectorText",
                        "modifierButton",
                        "modifierButtonActive",
                        "modifierButtonText",
                        "modifierButtonTextActive",
                        "cardProductText",
                        "cartOrderTypeButton",
                        "cartOrderTypeText",
                        "cartCouponButton",
                        "cartCouponButtonText",
                        "productViewInfoGradient",
                        "infoPanelBackground",
                        "backButton",
                        "backButtonIcon",
                        "menuCategoryText",
                        "emptyCartButtonText",
                        "sizeSelectorTextBackground",
                }
            }
        };

        /// <summary>
        /// Compares two palettes: null or empty on one side only gives false, and both null or both
        /// empty gives true. Otherwise the layouts must match and every old key must map to the
        /// same string in the new palette.
        /// </summary>
        private static bool CompareDictionary(LayoutType layoutTypeOld, LayoutType layoutTypeNew, Dictionary<string, string> keyValuePairsOld, Dictionary<string, string> keyValuePairsNew)
        {
            // Stays null until the loop runs. The empty checks above guarantee at least one pass,
            // so result has a value when it is read after the loop.
            bool? result= null;

            // Rejects old null with new non-null, and old empty with new non-empty or null. For
            // example, old empty with new null is false because null?.Count is null and null != 0
            // is true.
            if ((keyValuePairsOld == null && keyValuePairsNew != null) ||
                (keyValuePairsOld?.Count == 0 && keyValuePairsNew?.Count != 0)
            )
                return false;
            
            // Mirrors the check above: rejects old non-null with new null, and old non-empty with
            // new empty. Old null with new empty was already rejected above.
            if ((keyValuePairsOld != null && keyValuePairsNew == null) ||
                (keyValuePairsOld?.Count != 0 && keyValuePairsNew?.Count == 0)
            )
                return false;
            
            // Only pairs that are both null or both non-null reach here. The || stops after the
            // first test when both are null, so Count is never read on null. Two empty palettes
            // are equal.
            if ((keyValuePairsOld == null && keyValuePairsNew == null)||
                (keyValuePairsOld.Count == 0 && keyValuePairsNew.Count == 0))
                return true;

            // Palettes under different layouts are unequal whatever their contents.
            if (layoutTypeOld == layoutTypeNew)
            {
                // Only the old palette's keys are walked. With matching layouts, old {accent:#1}
                // and new {accent:#1, x:#2} therefore compare equal.
                foreach (var pallet in keyValuePairsOld)
                {
                    // Indexing the new palette with a missing key throws KeyNotFoundException,
                    // which Equals turns into false. For example, old {a:1} against new {b:1}
                    // gives false. Values compare as ordinal strings, so #FFFFFF and #ffffff
                    // differ.
                    result = result.HasValue ? pallet.Value == keyValuePairsNew[pallet.Key] && result.Value : pallet.Value == keyValuePairsNew[pallet.Key];
                }

                // Each step ANDs with the running result, so one mismatching value anywhere leaves
                // false.
                return result.Value;
            }

            return false;
        }
        
    }
}
