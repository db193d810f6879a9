/*
 * Keeps a static cache of the products sold in the host terminal group's restaurant sections and
 * builds flat or hierarchical menu item lists from it. UpdateActiveProducts, or the timer that
 * drives it, refreshes _products through GetActiveByRestaurantSectionProducts and GetProducts,
 * while ActiveProducts and the GetHierarchicalMenu overloads read it. The menu filters keep only
 * products whose Id is in _products and groups that contain such a product somewhere below them.
 * Readers call CheckProductsList first, so they wait out a running timer update and trigger one
 * when the cache is empty.
 */
#nullable enable
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Enums;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Timers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SymeVo.RalreRex.Helpers
{
    internal class ProductsHelper
    {
        private const string Source = nameof(ProductsHelper);

        /// <summary>
        /// Every assignment in this class stores a new list rather than editing one in place, which
        /// is what lets ActiveProducts notice a refresh by reference.
        /// </summary>
        private static List<IProduct> _products = new();
        private static List<ProductAndGroupItem>? _menuItems;
        private static List<ProductAndGroupItem>? _activeItems;
        /// <summary>
        /// The _products list that _activeItems was last built from, compared by reference in
        /// ActiveProducts.
        /// </summary>
        private static List<IProduct>? _activeItemsSource;
        private static Resto.Front.Api.Data.DataTransferObjects.HierarchicalMenu? _hierarchicalMenu;

        /// <summary>
        /// Позиции, продаваемые на заданной торговой секции.
        /// </summary>
        public static List<ProductAndGroupItem> ActiveProducts
        {
            get
            {
                // The list is rebuilt when it is empty, when the product list has changed, or while
                // a timer update is running, so callers never get a list left over from before an update.
                if (_activeItems == null || _activeItems.Count == 0 || !ReferenceEquals(_activeItemsSource, _products) || UpdateProductsTimer.UpdateAlreadyStarted)
                {
                    // Waits for any running update and fills _products if it is empty, before the
                    // projection reads it.
                    CheckProductsList();
                    _activeItemsSource = _products;
                    // parentGroupId here is the product's direct parent group, not the top-level
                    // group found in GetActiveByRestaurantSectionProducts, and products without a
                    // parent get null.
                    _activeItems = _products
                        .Select(
                            p => new ProductAndGroupItem
                            (
                                id: p.Id,
                                name: p.Name,
                                itemType: MenuItemType.Product,
                                parentGroupId: p.TryGetParent()?.Id,
                                price: p.Price
                            )
                        )
                        .ToList();
                }

                return _activeItems;
            }
        }

        /// <summary>
        /// Список продуктов и групп.
        /// </summary>
        public static List<ProductAndGroupItem>? MenuItems { get; set; }

        internal static void UpdateActiveProducts()
        {
            try
            {
                // If the call throws, this assignment is skipped and _products keeps its previous
                // contents.
                _products = GetActiveByRestaurantSectionProducts();
            }
            catch (AppDomainUnloadedException)
            {
                // Ничего не делаем, если выгружен AppDomain
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Ошибка обновления списка продаваемых позиций.", "SymeVo.RalreRex");
                PluginContext.Log.Error(e);
            }
        }

        internal static List<ProductAndGroupItem> GetHierarchicalMenu()
        {
            // Both filters below test against _products, so an empty cache would hide every group
            // and product.
            CheckProductsList();
            _hierarchicalMenu = PluginContext.Operations.GetHierarchicalMenu();

            _menuItems = [];
            // Groups are added before products, and top-level items get no parentGroupId.
            foreach (var productGroup in _hierarchicalMenu.ProductGroups.Where(CanBeShowGroupInMenuHierarchy))
            {
                _menuItems.Add(new ProductAndGroupItem
                (
                    id: productGroup.Id,
                    name: productGroup.Name,
                    itemType: MenuItemType.ProductGroup
                ));
            }

            foreach (var product in _hierarchicalMenu.Products.Where(CanBeProductShowInMenuHierarchy))
            {
                _menuItems.Add(new ProductAndGroupItem
                (
                    id: product.Id,
                    name: product.Name,
                    itemType: MenuItemType.Product,
                    price: product.Price
                ));
            }

            // MenuItems gets its own list holding the same items, so adding or removing entries
            // through it leaves the returned list unchanged.
            MenuItems = [.. _menuItems];

            return _menuItems;
        }

        /// <summary>
        /// Lists one level below the given group with the same filters as the top-level overload,
        /// tagging each item with that group's Id. It does not call CheckProductsList, so it relies
        /// on _products already being filled.
        /// </summary>
        internal static List<ProductAndGroupItem> GetHierarchicalMenu(IProductGroup productGroup)
        {
            List<ProductAndGroupItem> menuItems = [];

            var groups = productGroup.GetChildGroups();
            var products = productGroup.GetChildProducts();

            foreach (var childGroup in groups.Where(CanBeShowGroupInMenuHierarchy))
            {
                menuItems.Add(new ProductAndGroupItem
                (
                    id: childGroup.Id,
                    name: childGroup.Name,
                    itemType: MenuItemType.ProductGroup,
                    parentGroupId: productGroup.Id
                ));
            }

            foreach (var product in products.Where(CanBeProductShowInMenuHierarchy))
            {
                menuItems.Add(new ProductAndGroupItem
                (
                    id: product.Id,
                    name: product.Name,
                    itemType: MenuItemType.Product,
                    parentGroupId: productGroup.Id,
                    price: product.Price
                ));
            }

            return menuItems;
        }

        private static bool CanBeProductShowInMenuHierarchy(IProduct product)
        {
            // A linear search by Id over _products for each product checked.
            return _products.Any(p => p.Id.Equals(product.Id));
        }

        private static bool CanBeShowGroupInMenuHierarchy(IProductGroup productGroup)
        {
            // Recursive check: a group qualifies if any child group qualifies or any child product
            // is in _products. Where is lazy and Any stops at the first match. Example: A holds
            // only subgroup B, and B holds product P that is in _products; B is true, so A is
            // true. An empty group yields false.
            var groups = PluginContext.Operations.GetChildGroupsByProductGroup(productGroup).Where(CanBeShowGroupInMenuHierarchy);
            var products = PluginContext.Operations.GetChildProductsByProductGroup(productGroup).Where(CanBeProductShowInMenuHierarchy);

            return groups.Any() || products.Any();
        }

        internal static List<IProduct> GetActiveByRestaurantSectionProducts()
        {
            try
            {
                var products = GetProducts();
                Dictionary<IProduct, Guid?> productsToParent = [];
                foreach (var product in products)
                {
                    // Products without a parent group map to null, and the rest map to the Id of
                    // their top-level group.
                    var productGroup = product.TryGetParent();
                    if (productGroup == null)
                    {
                        productsToParent.Add(product, null);
                        continue;
                    }

                    var hierarchicalGroup = GetHierarchicalGroup(productGroup);
                    productsToParent.Add(product, hierarchicalGroup.Id);
                }

                // Also stores the result in _products. A product listed twice by GetProducts would
                // make Add throw, which ends in the catch below with an empty list.
                return _products = new List<IProduct>(productsToParent.Select(p => p.Key).ToList());
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(GetActiveByRestaurantSectionProducts)}", ex);
                // _products is not touched here, but UpdateActiveProducts then stores this empty
                // list.
                return new List<IProduct>().ToList();
            }
        }

        /// <summary>
        /// Получение списка позиций продающихся в данной торговой секции.
        /// </summary>
        private static List<IProduct> GetProducts()
        {
            try
            {
                var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
                // These are the sections of the terminal group this front runs on. A product is
                // kept when it is included in at least one of them.
                var restSections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(terminalGroup).ToList() ?? [];

                var products = (PluginContext.Operations.GetActiveProducts()?.ToList() ?? [])!;
                var restSectionProducts = new List<IProduct>();

                foreach (var product in products)
                {
                    // Example: the terminal has sections {S1, S2}. A product included in {S2, S3}
                    // is kept on S2, and the break stops further checks. A product only in {S3} is
                    // dropped.
                    var productRestSections = product.GetIncludedInMenuSections().ToList();
                    foreach (var restSection in restSections)
                    {
                        if (productRestSections.FirstOrDefault(s => s.Id == restSection.Id) != null)
                        {
                            restSectionProducts.Add(product);
                            break;
                        }
                    }
                }

                // No sections, or no product matching them, gives a logged warning and an empty
                // list.
                if (restSections.Count == 0 || restSectionProducts.Count == 0)
                {
                    PluginContext.Log.Warn("Produts or restaurant sections not found.");
                    return new List<IProduct>();
                }

                PluginContext.Log.Info($"{restSectionProducts.Count} products founded.");
                return restSectionProducts;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex, Source, "Error getting products.");
                // Failures here are also shown to the user, while the caller's catch only logs.
                PluginContext.Operations.AddErrorMessage("Не удалось получить номенклатуру. Обратитесь в техническую поддержку.", "SymeVo.RalreRex");

                return new List<IProduct>();
            }
        }

        private static IProductGroup GetHierarchicalGroup(IProductGroup currentProductGroup)
        {
            // Walks up through parents recursively to a group with no parent. Example: C inside B
            // inside A returns A, and a group with no parent returns itself.
            var parentProductGroup = currentProductGroup.TryGetParent();
            if (parentProductGroup != null)
            {
                currentProductGroup = GetHierarchicalGroup(parentProductGroup);
                return currentProductGroup;
            }

            return currentProductGroup;
        }

        /// <summary>
        /// Blocks the calling thread, spinning while UpdateProductsTimer reports an update in
        /// progress. It then asks the timer to refresh if _products is empty or another update
        /// started in the meantime.
        /// </summary>
        private static void CheckProductsList()
        {
            while (UpdateProductsTimer.UpdateAlreadyStarted);
            if (!_products.Any() || UpdateProductsTimer.UpdateAlreadyStarted)
                UpdateProductsTimer.UpdateActiveProducts();
        }
    }
}
