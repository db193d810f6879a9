/*
 * Builds one selectable group of a kiosk combo together with the dishes offered in it. Each
 * constructor looks up every candidate product through PluginContext.Operations and logs a warning
 * for each product it skips: one that is missing, one outside SSTMenu.AllProductsIds, or one whose
 * size setting does not match whether it has a scale; the LanviLor path also skips hidden ones.
 * Rows for the same product are merged into one DishPackageProduct whose Sizes list gains an entry
 * per size. Every accepted product id is added to SSTMenu.TargetDishesIds. DishPackage drops a
 * group whose Dishes end up empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Security;
using Resto.Front.Api;
using ObriRel.Front.Kiosk.Services;
using Resto.Front.Api.Data.Assortment;
using Get.KioskData.Menu;
using Get.KioskData.TRNs;
using Newtonsoft.Json.Converters;
using ObriRel.Front.Kiosk.Converters;
using Get.KioskData.Enums;
using Resto.Front.Api.Data.Common;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class DishPackageGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("dishes")]
        public List<DishPackageProduct> Dishes { get; set; }
        /// <summary>
        /// Per-group price; null unless the combo's price-modification type is 1.
        /// </summary>
        [JsonProperty("price")]
        public decimal? Price { get; set; }
        [JsonProperty("nameTranslations")]
        [JsonConverter(typeof(TranslationsConverter))]
        public Dictionary<string, string> NameTranslations { get; set; }

        /// <summary>
        /// Marks the combo's main group; left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsMain { get; set; }

        /// <summary>
        /// Resolved for every instance, including ones made by the parameterless constructor,
        /// because field initializers run before any constructor body.
        /// </summary>
        private readonly ILog _log = DependencyInjectionContainer.ResolveService<ILog>();

        public DishPackageGroup()
        {
        }

		//Конструктор для комбо-функционала GET
		public DishPackageGroup(KeyValuePair<ComboGroupInfoLanviLor, List<ComboProductLanviLor>> comboGroupByProducts, ProductLanviLor combo, ComboGroupLanviLor comboGroup)
        {
            // Dishes starts empty and is filled in the order of comboGroupByProducts.Value. Id,
            // order and main flag come from the pair's key, while name and translations come from
            // comboGroup.
            Dishes = new List<DishPackageProduct>();

            Id = comboGroupByProducts.Key.ComboGroupId;
            Name = comboGroup.Name;
            // Only type 1 gives each group its own price, the combo's PriceModification.
            // DishPackage then multiplies that value by the number of kept groups.
            Price = combo.ComboAdditionalInfo.PriceModificationType == 1
            ? combo.ComboAdditionalInfo.PriceModification
            : null;

            Order = comboGroupByProducts.Key.Order;
            // A missing ComboGroupMetaInfo counts as not main.
            IsMain = comboGroupByProducts.Key.ComboGroupMetaInfo?.IsMainGroup ?? false;

            NameTranslations = comboGroup.NameTranslations;

            foreach (var comboGroupProduct in comboGroupByProducts.Value)
            {
                var iikoProduct = PluginContext.Operations.TryGetProductById((Guid)comboGroupProduct.Id);
                // A product unknown to the front's assortment is skipped with a warning instead of
                // failing the whole group.
                if (iikoProduct == null)
                {
                    _log.Warn($"No product found for id {comboGroupProduct.Id} at package group {comboGroupByProducts.Key.ComboGroupId} : {combo.ComboAdditionalInfo.Name}.");
					continue;
				}

                if (comboGroupProduct.IsHidden)
                {
                    _log.Warn($"Product id: {iikoProduct.Id} name: {iikoProduct.Name} is hidden in group id: {comboGroupByProducts.Key.ComboGroupId} in LanviLor");
                    continue;
                }
                // AllProductsIds serves as the set of products allowed for sale; anything outside
                // it is left out of the combo.
                if (!SSTMenu.AllProductsIds.Any(pid => pid == iikoProduct.Id))
                {
                    _log.Warn(iikoProduct.Name + " is not allowed for sale.");
                    continue;
                }
                // A product with a scale needs a size, and a product without one must not carry a
                // size; either mismatch skips the row.
                if (iikoProduct.Scale != null && comboGroupProduct.SizeId == null)
                {
                    _log.Warn($"No size specified for {iikoProduct.Name} at package group {comboGroupByProducts.Key.ComboGroupId} : {combo.ComboAdditionalInfo.Name}.");
					continue;
				}
                if (iikoProduct.Scale == null && comboGroupProduct.SizeId != null)
                {
                    _log.Warn($"Size specified for {iikoProduct.Name} without scale at package group {comboGroupByProducts.Key.ComboGroupId} : {combo.ComboAdditionalInfo.Name}.");
					continue;
				}
                if (SSTMenu.AllProductsIds.Contains((Guid)comboGroupProduct.Id))
                {
                    // Finds an entry for the same product added by an earlier row, which happens
                    // when a group lists one product once per size.
                    var propsFilter = Dishes.Where(d => d.Id == comboGroupProduct.Id).ToList();
                    switch(propsFilter.Count())
                    {
                        case 0:
							// First row for a product: SizeId and DefaultSizeId both take this
							// row's size. Sizes is null for an unsized product; otherwise it holds
							// just this size with its price.
							Dishes.Add(new DishPackageProduct
							{
								Id = (Guid)comboGroupProduct.Id,
								SizeId = comboGroupProduct.SizeId,
								DefaultSizeId = comboGroupProduct.SizeId,
								PriceModificationAmount = comboGroupProduct.Price,
								OrderId = comboGroupProduct.Order,
								ForbiddenModifiers = new string[0],
								Sizes = comboGroupProduct.SizeId == null ? null : new List<Sizes>
								{
									new Sizes
									{
										SizeId = comboGroupProduct.SizeId,
										PriceModificationAmount = comboGroupProduct.Price
									}
								}
							});
							break;

                        case 1:
							// An existing entry gains this row's size and price. It is removed and
							// re-added, so it moves to the end of Dishes but keeps the OrderId,
							// SizeId and price of its first row. For example, rows A/small, B,
							// A/large give Dishes B, A, with A.Sizes holding small and large.
							Dishes.Remove(propsFilter.FirstOrDefault());
							var dish = propsFilter.FirstOrDefault();
							if (dish.Sizes == null)
								dish.Sizes = new List<Sizes>();
							dish.Sizes.Add(new Sizes { SizeId = comboGroupProduct.SizeId, PriceModificationAmount = comboGroupProduct.Price });
							Dishes.Add(dish);
							break;

                        // With two or more existing entries for the product, a further separate
                        // entry is added.
                        default:
							Dishes.Add(new DishPackageProduct
							{
								Id = (Guid)comboGroupProduct.Id,
								SizeId = comboGroupProduct.SizeId,
								DefaultSizeId = comboGroupProduct.SizeId,
								PriceModificationAmount = comboGroupProduct.Price,
								OrderId = comboGroupProduct.Order,
								ForbiddenModifiers = new string[0],
								Sizes = comboGroupProduct.SizeId == null ? null : new List<Sizes>
								{
									new Sizes
									{
										SizeId = comboGroupProduct.SizeId,
										PriceModificationAmount = comboGroupProduct.Price
									}
								}
							});
							break;
                    }
                    // Runs once per accepted row, so a product listed in several sizes is added
                    // several times.
                    SSTMenu.TargetDishesIds.Add((Guid)comboGroupProduct.Id);
                }
            }
        }

		//Конструктор для технологических комбо
		public DishPackageGroup(PackageGroup packageGroup, int idx, PackageSpecification comboSpecification, bool isMain)
        {
            // On this path the caller supplies the group's order and main flag, and the price
            // comes from GetComboPrice. Hidden flags are not checked here.
            Dishes = new List<DishPackageProduct>();

            Id = packageGroup.Id;
            Name = packageGroup.Name;
            Price = GetComboPrice(comboSpecification);
            Order = idx;
            IsMain = isMain;

            // idp counts rows that pass every check, including rows merged into an existing entry
            // as another size, so OrderId can skip values. Rows A/small, A/large, B give A order 0
            // and B order 2.
            var idp = 0;
            foreach (var childModifier in packageGroup.Products)
            {
                var product = PluginContext.Operations.TryGetProductById(childModifier.ProductId);
                if (product == null)
                {
                    _log.Warn($"No product found for id {childModifier.ProductId} at package group {packageGroup.Id}:{packageGroup.Name}");
                    continue;
                }
                if (!SSTMenu.AllProductsIds.Any(pid => pid == product.Id))
                {
                    _log.Warn(product.Name + " is not allowed for sale.");
                    continue;
                }
                if (product.Scale != null && childModifier.SizeId == null)
                {
                    _log.Warn($"No size specified for {product.Name} at package group {packageGroup.Id} : {packageGroup.Name}.");
                    continue;
                }
                if (product.Scale == null && childModifier.SizeId != null)
                {
                    _log.Warn($"Size specified for {product.Name} without scale at package group {packageGroup.Id} : {packageGroup.Name}.");
                    continue;
                }
                if (SSTMenu.AllProductsIds.Contains(childModifier.ProductId))
                {
                    var propsFilter = Dishes.Where(d => d.Id == childModifier.ProductId).ToList();
                    switch(propsFilter.Count())
                    {
                        case 0:
                            // A missing PriceModificationAmount becomes 0 on the dish but stays
                            // null inside its Sizes entry.
                            Dishes.Add(new DishPackageProduct
                            {
                                Id = childModifier.ProductId,
                                SizeId = childModifier.SizeId,
                                DefaultSizeId = childModifier.SizeId,
                                PriceModificationAmount = childModifier.PriceModificationAmount ?? 0,
                                OrderId = idp,
                                ForbiddenModifiers = new string[0],
                                Sizes = childModifier.SizeId == null ? null : new List<Sizes>
                                {
                                    new Sizes
                                    {
                                        SizeId = childModifier.SizeId,
                                        PriceModificationAmount = childModifier.PriceModificationAmount
                                    }
                                }
                            });
                            break;

                        case 1:
                            // Same merge as the LanviLor path: the size is appended and the entry
                            // moves to the end of Dishes.
                            Dishes.Remove(propsFilter.FirstOrDefault());
                            var dish = propsFilter.FirstOrDefault();
                            if (dish.Sizes == null)
                                 dish.Sizes = new List<Sizes>();
                            dish.Sizes.Add(new Sizes { SizeId = childModifier.SizeId, PriceModificationAmount = childModifier.PriceModificationAmount });
                            Dishes.Add(dish);
                            break;

                        default:
                            Dishes.Add(new DishPackageProduct
                            {
                                Id = childModifier.ProductId,
                                SizeId = childModifier.SizeId,
                                DefaultSizeId = childModifier.SizeId,
                                PriceModificationAmount = childModifier.PriceModificationAmount ?? 0,
                                OrderId = idp,
                                ForbiddenModifiers = new string[0],
                                Sizes = childModifier.SizeId == null ? null : new List<Sizes>
                                {
                                    new Sizes
                                    {
                                        SizeId = childModifier.SizeId,
                                        PriceModificationAmount = childModifier.PriceModificationAmount
                                    }
                                }
                            });
                            break;
                    }
                    SSTMenu.TargetDishesIds.Add(childModifier.ProductId);
                }
                idp++;
            }
        }

        //Задать стоимость набора
        private decimal? GetComboPrice(PackageSpecification comboSpecification)
        {
            // Maps the price-modification type to a per-group price. Only type 1 returns
            // PriceModification; type 0 and any other value return null, so type 2 with a
            // modification of 100 gives null.
            switch (comboSpecification.PriceModificationType)
            {
                case 0: //Без изменения.
                    return null;
                case 1: //Задать цену.
                    return comboSpecification.PriceModification;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Compares Id, Name, Order and Dishes; Price, IsMain and NameTranslations play no part,
        /// and any exception gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                if (!(obj is DishPackageGroup g))
                {
                    return false;
                }
                return (Id == g.Id) && (Name == g.Name) && (Order == g.Order) && (Dishes == g.Dishes);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
