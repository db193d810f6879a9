/*
 * Builds the kiosk menu from an external hierarchy and menu settings. The constructor filters
 * hierarchy items against visible products, turns top-level groups into MenuGroup trees and
 * generates combo packages. It then creates MenuDish and MenuProductFull entries for the target
 * ids and prunes groups, dishes and packages that failed or are not for sale. Package generation
 * first tries combos defined in the menu settings and falls back to TRNClient specifications; both
 * fill the static product-to-combo map that MenuDish construction reads, so they must run before
 * dishes are built. Static lists such as TargetDishesIds and TriggerProductsIds are shared across
 * instances and changed during construction, while helpers walk the group tree to find, relabel or
 * remove groups and goods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.Front.Kiosk.Exceptions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.UI;
using Get.KioskData.DTOs.Media;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Extensions;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Services
{
    public class SSTMenu
    {
        /// <summary>
        /// Maps a product id to the ids of combos or dish packages whose main group offers it; each
        /// list holds an id at most once. Both package generators fill it and MenuDish creation
        /// reads it, and the constructor never clears it, so entries from earlier menu builds stay.
        /// </summary>
        public static Dictionary<Guid, List<Guid>> ComboIdsByProductId { get; } = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// Maps a combo product id to the Guid parsed from that combo's ExternalId; it is written
        /// only for combos that contain a trigger group and, like the map above, is not cleared
        /// between builds.
        /// </summary>
        public static Dictionary<Guid, Guid> ComboProductIdsByExternalComboIds { get; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Group ids for which the modifier needs to be saved
        /// </summary>
        public static HashSet<Guid> SimpleModifierGroupIds { get; set; } = new HashSet<Guid>();

        /// <summary>
        /// Final list of groups for current kiosk
        /// </summary>
        public static List<Guid> TargetGroupIds = new List<Guid>();

        /// <summary>
        /// Final list of products for current kiosk
        /// </summary>
        public static List<Guid> TargetDishesIds = new List<Guid>();

        /// <summary>
        /// Final list for all modifiers groups id used for current kiosk
        /// </summary>
        public static List<Guid> TargetModifiersIds = new List<Guid>();

        /// <summary>
        /// Created by the constructor only when TransportApiKey is non-empty; otherwise the value
        /// from an earlier build, or null, is kept, and GeneratePackageUsingTransportCombo returns
        /// false when it is null.
        /// </summary>
        public static TRNClient TRNClient = null;

        /// <summary>
        /// Product and optional size pairs whose stop-list remaining amount is at or below the
        /// StopListAmount setting; cleared and refilled on every build.
        /// </summary>
        public static readonly List<(Guid id, Guid? productSizeId)> DisabledProductsWithSizesIds = new List<(Guid id, Guid? productSizeId)>();
        /// <summary>
        /// Ids that RemoveTriggerDishesFromMenu drops from Dishes: trigger products and combo
        /// products collected by both package generators. Nothing in this class clears it, so ids
        /// accumulate over builds.
        /// </summary>
        private static readonly HashSet<Guid> TriggerProductsIds = new HashSet<Guid>();
        /// <summary>
        /// Receives every dish package id at the end of each build; the constructor appends without
        /// clearing, so ids can repeat across builds.
        /// </summary>
        public static readonly List<Guid> MainCourseIds = new List<Guid>();
        /// <summary>
        /// Resolved from the container on the first group image download, not when the type loads.
        /// </summary>
        private static readonly Lazy<IMediaContentRepositoryService> _mediaContentRepositoryService =
            new Lazy<IMediaContentRepositoryService>(DependencyInjectionContainer.ResolveService<IMediaContentRepositoryService>);

        /// <summary>
        /// Full product entries for target dishes, modifiers and, when the LanviLor path adds them,
        /// combo products; the parameterless constructor leaves it null while the other
        /// constructors start it empty.
        /// </summary>
        [JsonProperty("products")] public List<MenuProductFull> Products { get; set; }

        [JsonProperty("dishes")] public List<MenuDish> Dishes = new List<MenuDish>();
        [JsonProperty("dishPackages")] public List<DishPackage> DishPackages = new List<DishPackage>();
        [JsonProperty("groups")] public List<MenuGroup> Groups = new List<MenuGroup>();
        [JsonProperty("tagsList")] public List<MenuTag> MenuTags = new List<MenuTag>();
        /// <summary>
        /// Set only when the configured promo product is among Products and allowed for sale.
        /// </summary>
        [JsonProperty("promoDish")] public Guid? PromoDishId { get; set; }
        /// <summary>
        /// The hierarchy from the latest build, already filtered down to visible products and all
        /// groups.
        /// </summary>
        public static Get.KioskData.Menu.SSTHierarchy SrcHierarchy { get; set; }

        /// <summary>
        /// Visible products from the front API for the latest build; see the note on sharing where
        /// TargetDishesIds is assigned.
        /// </summary>
        public static List<Guid> AllProductsIds { get; set; }

        /// <summary>
        /// Leaves Products null; the four other menu lists keep their empty field initializers.
        /// </summary>
        public SSTMenu()
        {
        }

        /// <summary>
        /// Creates a menu with empty Products and Groups and does no other work, so the count
        /// checks in Equals can run on it.
        /// </summary>
        public SSTMenu(object obj)
        {
            Products = new List<MenuProductFull>();
            Groups = new List<MenuGroup>();
        }

        /// <summary>
        /// Runs the whole build in a fixed order: reset static lists, read stop-list and visible
        /// products, filter the hierarchy, build top groups, generate packages, build dishes and
        /// products, then prune. Packages come before dishes because MenuDish reads
        /// ComboIdsByProductId, and products come before the package checks because those look
        /// packages up in Products with First. lanviLorMenu is used with ?. in some places, but its
        /// Groups is read directly, so it must not be null.
        /// </summary>
        public SSTMenu(Get.KioskData.Menu.SSTHierarchy extHierarchy, Get.KioskData.Menu.ExternalMenuSettings lanviLorMenu)
        {
            Dishes = new List<MenuDish>();
            DishPackages = new List<DishPackage>();
            Groups = new List<MenuGroup>();
            MenuTags = new List<MenuTag>();

            PluginContext.Log.Info(
                $"SSTHierarchy product count: {extHierarchy.Items.Count(x => x.IsProduct == true)} and groups count: {extHierarchy.Items.Count(x => x.IsProduct == false)}");

            // Only these four static lists are reset; combo maps, trigger ids and main course ids
            // persist from earlier builds.
            TargetDishesIds.Clear();
            DisabledProductsWithSizesIds.Clear();
            TargetGroupIds.Clear();
            TargetModifiersIds.Clear();

            // Stores the stop-list amounts seen before this build in MenuChangeNotifier; the same
            // amounts are read again below to disable products.
            MenuChangeNotifier.OldRemainingAmounts = PluginContext.Operations.GetStopListProductsRemainingAmounts();

            if (!string.IsNullOrEmpty(FenvoDexPlugin.GlobalSettings.Get<string>(a => a.TransportApiKey)))
            {
                TRNClient = new TRNClient(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.TransportApiKey));
            }

            AllProductsIds = PluginContext.Operations.GetVisibleProducts();

            var stopListProductsRemainingAmounts = PluginContext.Operations.GetStopListProductsRemainingAmounts();

            // Dumps id, size id and amount for each stop-list entry; the ?. only guards the dump,
            // and the loop below reads the collection directly.
            DebugHelper.DumpToFile("stopListProductsRemainingAmounts", stopListProductsRemainingAmounts?.Select(x =>
                new
                {
                    id = x.Key.Product.Id,
                    sizeId = x.Key.ProductSize?.Id,
                    amount = x.Value
                }));

            // Entries at or below the threshold count as disabled. With StopListAmount 0, an
            // amount of 0 disables the product or size and an amount of 2 does not; a null
            // ProductSize records the product without a size.
            foreach (var item in stopListProductsRemainingAmounts.Where(s => s.Value <= FenvoDexPlugin.GlobalSettings.Get<int>(a => a.StopListAmount)))
            {
                DisabledProductsWithSizesIds.Add((item.Key.Product.Id, item.Key.ProductSize?.Id));
            }

            // Keeps every group item but only the products whose id is in AllProductsIds, so
            // hidden products drop out before any group or dish is built.
            extHierarchy.Items = extHierarchy.Items.Where(p =>
                    AllProductsIds.Any(pid => p.Id == pid) ||
                    !p.IsProduct)
                .ToList();

            SrcHierarchy = extHierarchy;
            // With UseAllProducts every visible product becomes a target and the same list object
            // is assigned, so later AddRange calls on TargetDishesIds also lengthen
            // AllProductsIds; otherwise only products left in the filtered hierarchy are targets.
            TargetDishesIds = FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.UseAllProducts)
                ? AllProductsIds
                : extHierarchy.Items.Where(i => i.IsProduct).Select(i => i.Id).ToList();

            // Schedules active today or all day are only logged here; schedules are otherwise used
            // only for the combo group check in GeneratePackageUsingLanviLorCombo.
            var activeSchedules = lanviLorMenu?.Schedules?.Where(schedule => schedule.IsActive && (schedule.DayOfWeek == DateTime.Now.DayOfWeek || schedule.IsActiveAllDay));
            if (activeSchedules != null)
            {
                PluginContext.Log.Info("Active schedules for current day: " + string.Join(" | ", activeSchedules.Select(s => new { s.Name, s.Id, s.StartTime, s.EndTime })));
            }
            var hierarchyGroups = extHierarchy.Items.Where(i => !i.IsProduct).ToList();

            // A top-level group has no parent id, or its parent is not a group in the filtered
            // hierarchy. Example: groups A (no PID), B (PID A) and C (PID of a missing item) yield
            // A and C.
            var groupsWithProductsAndParents = extHierarchy.Items.Where(i => !i.IsProduct && (!i.PID.HasValue ||
                                                                                              !hierarchyGroups.Any(g => g.Id == i.PID))).ToList();
            // Each top group is built by MenuGroup.GetMenuGroup with the settings groups; nested
            // groups are reached later only through ChildGroups.
            Groups = groupsWithProductsAndParents.Select(i => MenuGroup.GetMenuGroup(i, lanviLorMenu.Groups)).ToList();
            // MenuIndex records the position in the top-level list at this point; later removals
            // do not renumber it.
            for (int i = 0; i < Groups.Count; i++)
            {
                Groups[i].MenuIndex = i;
            }
            // Lists top-level ids only, taken before any group is pruned.
            TargetGroupIds = Groups.Select(grp => grp.Id).ToList();

            // Uses Single, so every menu group id at any depth must appear exactly once in the
            // settings groups, or the constructor throws.
            FillGroupsDescriptions(Groups, lanviLorMenu.Groups);

            // Reset before package generation because the LanviLor step adds combo products to it.
            Products = new List<MenuProductFull>();

            try
            {
                // The transport combo is tried only when the LanviLor combo step returns false. Any
                // exception from either step is logged and the menu is built without packages.
                if (!GeneratePackageUsingLanviLorCombo(lanviLorMenu) && !GeneratePackageUsingTransportCombo(lanviLorMenu))
                {
                    // On this path DishPackages is empty, since every false return in both
                    // generators either leaves the initial empty list or assigns an empty one.
                    PluginContext.Log.Warn("Can't load package using LanviLor and Transport combo! Combo products are not loaded!");
                }

            }
            catch (Exception e)
            {
                // An exception may leave DishPackages, Groups and the static combo maps partly
                // updated; the build goes on with whatever state they hold.
                PluginContext.Log.Error($"Got error while trying to generate dish packages: {e.Message}", e);
            }

            if (MenuLoader.LanviLorAdditionalMenu?.Products?.Count > 0)
            {
                // Adds non-combo products from the additional menu that have an id and are not yet
                // targeted. ToList finishes before AddRange, so duplicates inside the additional
                // menu itself can both pass; the Distinct calls below absorb them.
                TargetDishesIds.AddRange(MenuLoader.LanviLorAdditionalMenu.Products
                    .Where(x => x.Id.HasValue &&
                                x.ComboStructure == null &&
                                !TargetDishesIds.Contains(x.Id.Value))
                    .Select(x => x.Id.Value).ToList());
            }

            if (MenuLoader.LanviLorGiftsMenu?.Products?.Count > 0)
            {
                // Same rule for the gifts menu; it runs after the additional menu, so its ids are
                // also checked against those.
                TargetDishesIds.AddRange(MenuLoader.LanviLorGiftsMenu.Products
                    .Where(x => x.Id.HasValue &&
                                x.ComboStructure == null &&
                                !TargetDishesIds.Contains(x.Id.Value))
                    .Select(x => x.Id.Value).ToList());
            }

            // Each distinct target becomes a MenuDish with the combo ids its product belongs to,
            // or an empty list; this reads the map filled during package generation above.
            var dishes = TargetDishesIds
                .Distinct()
                .Select(i => new MenuDish(i, ComboIdsByProductId.ContainsKey(i) ? ComboIdsByProductId[i] : new List<Guid>(), lanviLorMenu))
                .ToList();


            // Dishes flagged IsBug are dropped from Dishes and kept aside so their goods can be
            // taken out of groups.
            Dishes = dishes.Where(x => !x.IsBug).ToList();
            var bugsProducts = dishes.Where(x => x.IsBug).ToList();

            // Only top-level groups are scanned here, so goods in nested groups keep bug product
            // ids. ToArray snapshots the matches so Groups can be edited inside the loop.
            foreach (var group in Groups.Where(g =>
                            g.ChildGoods.Any(c => bugsProducts.Any(b => b.Id == c.GoodId)))
                        .ToArray())
            {
                var currentGroup = Groups.FirstOrDefault(x => x.Id == group.Id);
                currentGroup.ChildGoods = currentGroup.ChildGoods.Where(c => bugsProducts.All(b => b.Id != c.GoodId)).ToList();

                // если группа после этой фильтрации стала пустая, то удаляем её
                if (currentGroup.ChildGroups.Count < 1 && currentGroup.ChildGoods.Count < 1)
                {
                    Groups.RemoveAll(x => x.Id == currentGroup.Id);
                }
            }

            // Built only for the debug dump below.
            var relatedGoodsByDishId = Dishes.ToDictionary(d => d.Id, d => d.RelatedGoods);
            DebugHelper.DumpToFile("relatedGoodsByDishId", relatedGoodsByDishId);

            // Appends whatever TargetModifiersIds holds at this point, so modifier products also
            // get MenuProductFull entries in the loop that follows.
            TargetDishesIds.AddRange(TargetModifiersIds);

            var failedToAddProducts = new List<(Guid id, string name)>();
            // Iterates a copied, de-duplicated list because ClearMenuItemsOnError removes ids from
            // TargetDishesIds inside the loop, which would otherwise break the enumeration.
            foreach (var dishesId in TargetDishesIds.ToList().Distinct())
            {
                // Null when the id is not in the filtered hierarchy, as for additional menu, gift,
                // modifier or all-products ids; MenuProductFull receives it as is.
                var e = extHierarchy.Items.FirstOrDefault(i => i.Id == dishesId);

                try
                {
                    // Only the two exception types below are caught; any other exception leaves
                    // the constructor.
                    Products.Add(new MenuProductFull(dishesId, e, lanviLorMenu));
                }
                catch (ProductWithPermissiveMarkingTypeException ex)
                {
                    // Failing products are gathered for one summary warning and removed from
                    // Dishes, TargetDishesIds and groups at every depth.
                    failedToAddProducts.Add((ex.ProductId, ex.ProductName));
                    ClearMenuItemsOnError(dishesId);
                }
                catch (InvalidDraftBeerVolumeException ex)
                {
                    PluginContext.Log.Warn($"Got error while trying to construct product: {ex.Message}");
                    // No product entry is added for this id; the logged message is its only
                    // record.
                    ClearMenuItemsOnError(dishesId);
                }
            }

            if (failedToAddProducts.Any())
            {
                var productsInfo = string.Join("\t", failedToAddProducts.Select(x => $"id: {x.id} - name: {x.name}"));
                PluginContext.Log.Warn($"Products with permissive marking type error (MarkingDishType is Permissive):\n{productsInfo}");
            }

            // Runs after Products is built because it finds each invalid package's product with
            // First, which throws if that product is missing.
            RemoveFromSaleDishPackagesWithNotAllowedForSaleProducts();
            // Runs after invalid packages are removed, so only the kept packages get their default
            // sizes adjusted.
            ChangeDefaultSizesForDishPackages();

            // A deferred query, evaluated once when SerializeObject writes it to the log.
            var notAllowedProducts = Products.Where(x => x.AllowedForSale == false);

            PluginContext.Log.Info($"Not allowed for sale products: {JsonConvert.SerializeObject(notAllowedProducts)}");


            // Every package id is appended to the static MainCourseIds.
            foreach (var dishPackage in DishPackages)
            {
                MainCourseIds.Add(dishPackage.Id);
            }

            // promoName only feeds the log at the end; PromoDishId is set only for a promo product
            // that is in Products and allowed for sale.
            var promoName = string.Empty;
            if (FenvoDexPlugin.GeneralSettings.PromoDishId.HasValue)
            {
                var dish = Products.FirstOrDefault(x => x.Id == FenvoDexPlugin.GeneralSettings.PromoDishId.Value);

                if (dish != null)
                {
                    promoName = dish.Name ?? "";

                    if (dish.AllowedForSale)
                    {
                        PromoDishId = dish.Id;
                        MenuLoader.PromoDishId = dish.Id;
                    }
                    else
                    {
                        promoName += " - not allowed for sale";
                    }
                }
                else
                {

                    // A promo product outside the menu is looked up in the front API only to name
                    // it in the log.
                    var product = PluginContext.Operations.GetProductById(FenvoDexPlugin.GeneralSettings.PromoDishId.Value);

                    if (product != null)
                    {
                        promoName = $"{product.Name} - not allowed for sale";
                    }
                    else
                    {
                        promoName = $"Cannot finde product by id {FenvoDexPlugin.GeneralSettings.PromoDishId.Value}";
                    }
                }
            }
            else
            {
                promoName = $"empty";
            }

            // Allergen groups are added before tags; a null settings object or list adds nothing.
            MenuTags.AddRange(lanviLorMenu?.AllergenGroups?.Select(a => new MenuTag(a)) ?? Enumerable.Empty<MenuTag>());
            MenuTags.AddRange(lanviLorMenu?.Tags?.Select(t => new MenuTag(t)) ?? Enumerable.Empty<MenuTag>());

            // Empty groups go first, so if a single top group remains with no goods it has child
            // groups to lift into the top level.
            RemoveEmptyGroups(Groups);
            OpenChildGroupIfHierarchyGroupIsSingle();
            // Removes trigger ids from Dishes only; group goods and Products keep them.
            RemoveTriggerDishesFromMenu();
            // Images are downloaded for the final group tree, after all pruning.
            DownloadAndFillImagesForGroups(Groups, lanviLorMenu);
            PluginContext.Log.Info($"Promo product: {promoName}");
            PluginContext.Log.Info($"Disabled products count: {DisabledProductsWithSizesIds.Count}");
            PluginContext.Log.Info($"External hierarchy products count: {extHierarchy.Items.Count(i => i.IsProduct)}");
            PluginContext.Log.Info($"External hierarchy groups count: {hierarchyGroups.Count}");
            PluginContext.Log.Info($"Target dishes ids count: {TargetDishesIds.Count}");
            PluginContext.Log.Info($"All products count: {AllProductsIds.Count}");
            PluginContext.Log.Info($"Top group count: {Groups.Count}");
            PluginContext.Log.Info($"Products count: {Products.Count}");
        }

        /// <summary>
        /// Post-order recursion: children are pruned first, so a parent whose only children were
        /// empty becomes empty and is removed in the same pass. Example: A holds only B and B holds
        /// nothing; B is removed, then A. Iterating a copy lets Remove change the list during the
        /// loop.
        /// </summary>
        private void RemoveEmptyGroups(List<MenuGroup> groups)
        {
            foreach (var menuGroup in groups.ToList())
            {
                if (menuGroup.ChildGroups.Any())
                {
                    RemoveEmptyGroups(menuGroup.ChildGroups);
                }

                if (menuGroup.ChildGoods.Count == 0 && menuGroup.ChildGroups.Count == 0)
                {
                    groups.Remove(menuGroup);
                    PluginContext.Log.Info($"Removing empty menu group {menuGroup}");
                }
            }
        }

        /// <summary>
        /// A package is kept only when it has at least one group and no invalid groups. Otherwise
        /// its product leaves Products, the package leaves DishPackages, and its id leaves Dishes,
        /// targets and every group. Iterating a copy allows the removal inside the loop.
        /// </summary>
        private void RemoveFromSaleDishPackagesWithNotAllowedForSaleProducts()
        {
            foreach (var dishPackage in DishPackages.ToList())
            {
                var isDishPackageContainsInvalidGroups = dishPackage.InvalidGroups.Count > 0;
                var isDishPackageValid = dishPackage.Groups.Length != 0 && !isDishPackageContainsInvalidGroups;
                if (isDishPackageValid)
                {
                    continue;
                }

                // First throws if the package has no matching product, so each package id must be
                // in Products.
                var menuProduct = Products.First(p => p.Id == dishPackage.Id);

                Products.Remove(menuProduct);

                DishPackages.Remove(dishPackage);

                ClearMenuItemsOnError(dishPackage.Id);

                PluginContext.Log.Warn($"Dish package id: {dishPackage.Id} name: {menuProduct.Name} was REMOVED from currentMenu, because it contains dishPackageGroups where all products are not allowed for sale, or not contains any combo group {(isDishPackageContainsInvalidGroups ? $"contains invalid groups: {string.Join(",", dishPackage.InvalidGroups)}" : "")}");
            }
        }

        /// <summary>
        /// Adjusts default sizes one package at a time; a package may end up marked not allowed for
        /// sale instead of being removed.
        /// </summary>
        private void ChangeDefaultSizesForDishPackages()
        {
            foreach (var dishPackage in DishPackages)
            {
                HandleDishPackage(dishPackage);
            }
        }

        /// <summary>
        /// For each sized dish in each package group, a default size that the product marks not
        /// allowed for sale is replaced by the first scale size the dish lists that is allowed. If
        /// none exists, the package product is marked not allowed for sale and the rest of the
        /// package is skipped. Example: default S is not allowed, the dish lists S and M, and M is
        /// allowed, so the default becomes M.
        /// </summary>
        private void HandleDishPackage(DishPackage dishPackage)
        {
            foreach (var @group in dishPackage.Groups)
            {
                foreach (var dish in @group.Dishes.Where(d => d.Sizes?.Count > 0))
                {
                    var product = Products.First(p => p.Id == dish.Id);

                    // Null only when the product has no scale or no size list; the dish is then
                    // left alone.
                    var defaultSize = product.Scale?.Sizes?.First(s => dish.DefaultSizeId.HasValue && s.Id == dish.DefaultSizeId.Value);

                    if (defaultSize == null || defaultSize.AllowedForSale) continue;

                    if (product.Scale != null)
                    {
                        // Scale order decides which allowed size wins, not the order of the dish
                        // sizes.
                        dish.DefaultSizeId = product.Scale.Sizes.FirstOrDefault(s => dish.Sizes.Any(dishSize => dishSize.SizeId.HasValue && dishSize.SizeId.Value == s.Id) && s.AllowedForSale)?.Id;
                    }

                    if (dish.DefaultSizeId.HasValue)
                    {
                        PluginContext.Log.Info($"Change default size for dish package {dishPackage.Id}, in group {@group.Id}, dish {dish.Id} to sizeId {dish.DefaultSizeId}");
                    }
                    else
                    {
                        var menuProduct = Products.First(p => p.Id == dishPackage.Id);

                        menuProduct.AllowedForSale = false;

                        PluginContext.Log.Warn($"Dish package id: {dishPackage.Id} name: {menuProduct.Name} is AllowedForSale false, because dish {dish.Id} in group {@group.Id} has no allowed sizes");

                        // Ends work on this package; later groups and dishes in it keep their
                        // defaults.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes one id from Dishes, from TargetDishesIds and from the goods of every group at
        /// every depth; Products and DishPackages are untouched. List.Remove drops only the first
        /// occurrence in TargetDishesIds.
        /// </summary>
        private void ClearMenuItemsOnError(Guid dishId)
        {
            Dishes.RemoveAll(d => d.Id == dishId);
            if (TargetDishesIds.Contains(dishId))
            {
                TargetDishesIds.Remove(dishId);
            }

            // remove dish from group
            var queue = new Stack<MenuGroup>(Groups);
            // The variable holds a Stack, so groups are visited depth-first; every group is
            // visited once, and null ChildGoods, ChildGroups or child entries are skipped.
            while (queue.Count > 0)
            {
                var currentGroup = queue.Pop();
                currentGroup.ChildGoods?.RemoveAll(c => c.GoodId == dishId);
                if (currentGroup.ChildGroups != null)
                {
                    foreach (var item in currentGroup.ChildGroups)
                    {
                        if (item != null)
                        {
                            queue.Push(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Dishes loses the trigger ids; group goods and Products still hold them. The Where
        /// filter runs lazily during the loop, and RemoveAll changes Dishes, not the HashSet being
        /// enumerated.
        /// </summary>
        private void RemoveTriggerDishesFromMenu()
        {
            foreach (var triggerProductId in TriggerProductsIds.Where(triggerProductId => Dishes.Any(d => d.Id.Equals(triggerProductId))))
            {
                Dishes.RemoveAll(d => d.Id.Equals(triggerProductId));
            }
        }

        /// <summary>
        /// When exactly one top group remains and its ChildGoods list is empty (not null), its
        /// child groups become the top level. The lifted groups keep their MenuIndex values.
        /// </summary>
        private void OpenChildGroupIfHierarchyGroupIsSingle()
        {
            if (Groups.Count == 1)
            {
                if (Groups.Any(x => x.ChildGoods?.Count == 0))
                {
                    Groups = Groups.First().ChildGroups;
                }
            }
        }

        /// <summary>
        /// Copies descriptions from the settings groups onto the whole tree by id. Single throws
        /// when an id has no match or several, which aborts the constructor because this runs
        /// outside its try block. GetComboGroupFromLanviLorMenu later matches these descriptions
        /// against the package group number.
        /// </summary>
        private void FillGroupsDescriptions(List<MenuGroup> menuGroups, List<GroupLanviLor> obridexGroups)
        {
            foreach (var menuGroup in menuGroups)
            {
                var iikoGroup = obridexGroups.Single(g => g.Id.Equals(menuGroup.Id));
                menuGroup.Description = iikoGroup.Description;

                if (menuGroup.ChildGroups.Any())
                {
                    FillGroupsDescriptions(menuGroup.ChildGroups, obridexGroups);
                }
            }
        }

        /// <summary>
        /// Recurses into children before handling the parent. A group with no settings entry or an
        /// empty ExternalPictureUrl keeps its Media as is; otherwise Media holds the download
        /// result, with content attached only when a value came back.
        /// </summary>
        private static void DownloadAndFillImagesForGroups(IList<MenuGroup> menuGroups, Get.KioskData.Menu.ExternalMenuSettings lanviLorMenu)
        {
            PluginContext.Log.Info($"Start to downloading images...");

            foreach (var menuGroup in menuGroups)
            {
                var obridexMenuGroup = lanviLorMenu.Groups.FirstOrDefault(g => g.Id.Equals(menuGroup.Id));

                if (menuGroup.ChildGroups.Any())
                {
                    DownloadAndFillImagesForGroups(menuGroup.ChildGroups, lanviLorMenu);
                }

                if (!string.IsNullOrEmpty(obridexMenuGroup?.ExternalPictureUrl))
                {
                    var mediaContent =
                        _mediaContentRepositoryService.Value
                            .DownloadExternalMedia(obridexMenuGroup.ExternalPictureUrl);
                    menuGroup.Media = new Get.KioskData.DTOs.Media.Media(mediaContent, mediaContent.HasValue
                        ? new MediaContent(mediaContent.Value,
                            Get.KioskData.DTOs.Media.MediaType.Image)
                        : null);
                }
            }

            PluginContext.Log.Info($"Images downloaded");
        }

        /// <summary>
        /// Two menus are equal when their Products, Dishes, DishPackages and Groups match in order
        /// by element Equals; MenuTags and PromoDishId are not compared. Comparing counts first
        /// skips the element checks when sizes differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var menu = obj as SSTMenu;

            if (menu is null)
                return false;

            if (Products.Count != menu.Products.Count ||
                Dishes.Count != menu.Dishes.Count ||
                DishPackages.Count != menu.DishPackages.Count ||
                Groups.Count != menu.Groups.Count)
            {
                return false;
            }

            return Products.SequenceEqual(menu.Products) &&
                   Dishes.SequenceEqual(menu.Dishes) &&
                   DishPackages.SequenceEqual(menu.DishPackages) &&
                   Groups.SequenceEqual(menu.Groups);
        }

        /// <summary>
        /// Pre-order depth-first search for the first group whose Description equals
        /// iikoGroupArticle, ignoring case. Groups with blank descriptions never match, and null is
        /// returned when nothing matches.
        /// </summary>
        private static MenuGroup GetComboGroupFromLanviLorMenu(IList<MenuGroup> menuGroups, string iikoGroupArticle)
        {
            MenuGroup comboGroup = null;
            foreach (var menuGroup in menuGroups)
            {
                if (!string.IsNullOrWhiteSpace(menuGroup.Description) &&
                    menuGroup.Description.Equals(iikoGroupArticle, StringComparison.InvariantCultureIgnoreCase))
                {
                    comboGroup = menuGroup;
                    break;
                }

                if (menuGroup.ChildGroups.Any())
                {
                    comboGroup = GetComboGroupFromLanviLorMenu(menuGroup.ChildGroups, iikoGroupArticle);

                    if (comboGroup != null)
                    {
                        break;
                    }
                }
            }

            return comboGroup;
        }

        /// <summary>
        /// Depth-first search for the first group with the given id.
        /// </summary>
        private static MenuGroup FindMenuGroupById(IList<MenuGroup> menuGroups, Guid? id)
        {
            // A null id never matches. Null ChildGroups lists are skipped, and the first match in
            // tree order wins.
            foreach (var menuGroup in menuGroups)
            {
                if (menuGroup.Id == id)
                {
                    return menuGroup;
                }

                var found = menuGroup.ChildGroups != null ? FindMenuGroupById(menuGroup.ChildGroups, id) : null;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the first group with comboGroup's id found in tree order from whichever list
        /// holds it, and returns whether a removal happened. The loop breaks right after Remove, so
        /// the changed list is not enumerated further. comboGroup must not be null because its Id
        /// is read for each group.
        /// </summary>
        private bool TryRemoveComboGroup(IList<MenuGroup> menuGroups, MenuGroup comboGroup)
        {
            var isRemoved = false;
            foreach (var menuGroup in menuGroups)
            {
                if (menuGroup.Id == comboGroup.Id)
                {
                    isRemoved = menuGroups.Remove(menuGroup);
                    if (isRemoved)
                    {
                        PluginContext.Log.Info("Combo group removed");
                        break;
                    }
                }

                if (menuGroup.ChildGroups.Any())
                {
                    isRemoved = TryRemoveComboGroup(menuGroup.ChildGroups, comboGroup);
                    if (isRemoved)
                    {
                        PluginContext.Log.Info("Combo group removed");
                        break;
                    }
                }
            }

            return isRemoved;
        }

        /// <summary>
        /// Builds packages from the combo products listed in the settings group whose ExternalId is
        /// comboGroupId. Each combo with at least two combo groups and an active flag yields a
        /// DishPackage. A group named as a trigger switches the package to trigger logic, with the
        /// first product of that group as the main dish. Returns false when the group is missing or
        /// no package was made, which lets the constructor try the transport path.
        /// </summary>
        private bool GeneratePackageUsingLanviLorCombo(Get.KioskData.Menu.ExternalMenuSettings lanviLorMenu)
        {
            PluginContext.Log.Info("Generating package using LanviLorCombo...");

            // select package group
            var groupLanviLorWithCombos = lanviLorMenu.Groups.FirstOrDefault(x => x.ExternalId.Equals("comboGroupId", StringComparison.OrdinalIgnoreCase));

            if (groupLanviLorWithCombos is null)
            {
                return false;
            }

            PluginContext.Log.Info($"Selected package group name: {groupLanviLorWithCombos.Name} - id: {groupLanviLorWithCombos.Id}");


            var dishPackages = new List<DishPackage>();
            var triggerDishes = new Dictionary<Guid, Guid>();
            foreach (var comboInfo in groupLanviLorWithCombos.GroupStructure.ProductsInGroup)
            {
                // Each combo is wrapped so that one failing combo is logged and the others still
                // run.
                try
                {
                    var comboProduct =
                        lanviLorMenu.Products.FirstOrDefault(x => x.Id == comboInfo.ProductId);

                    // Combos with fewer than two combo groups or an inactive flag are skipped.
                    if (comboProduct?.ComboStructure?.Groups == null ||
                        comboProduct.ComboStructure.Groups.Count <= 1 ||
                        !comboProduct.ComboAdditionalInfo.IsActive)
                    {
                        PluginContext.Log.Warn($"Skip combo product {comboProduct.Id} : {comboProduct.Name}, because his Groups is null or Groups count <= 1, or IsActive false");
                        continue;
                    }

                    var comboAdditional = new Dictionary<ComboGroupInfoLanviLor, List<ComboProductLanviLor>>();
                    // Defaults: the combo itself is the main dish, the main group is the one
                    // flagged IsMainGroup, and the package uses plain LanviLor logic; a trigger
                    // group overrides all of these.
                    var mainDishTargetId = comboProduct.Id.Value;
                    var mainGroupId = comboProduct.ComboStructure.Groups.FirstOrDefault(g => g.ComboGroupMetaInfo.IsMainGroup)?.ComboGroupId;
                    var targetDishIdsContainsMainDish = true;
                    Guid? mainDishGroupId = null;
                    var createdComboType = CreatedComboType.LanviLorLogic;
                    foreach (var comboGroupInfo in comboProduct.ComboStructure.Groups)
                    {
                        // Combo group entries without a matching settings combo group are ignored
                        // entirely.
                        var comboGroup =
                            lanviLorMenu.ComboGroups.FirstOrDefault(x => x.Id == comboGroupInfo.ComboGroupId);
                        if (comboGroup != null)
                        {
                            // Check if combo has trigger
                            if (comboGroup.Name.ToLower().Contains("триггер") || comboGroup.Name.ToLower().Contains("trigger"))
                            {
                                // First throws on an empty trigger group and Guid.Parse throws on
                                // a non-Guid ExternalId; both are caught for this combo only.
                                var dishPackageProduct = comboGroupInfo.Products.First();
                                mainDishTargetId = dishPackageProduct.Id.Value;
                                comboProduct.FromLanviLorId = mainDishTargetId.ToString();
                                ComboProductIdsByExternalComboIds[comboProduct.Id.Value] = Guid.Parse(comboProduct.ExternalId);
                                // True when the combo id is absent from TargetDishesIds; only then
                                // is a MenuProductFull for the combo added below.
                                targetDishIdsContainsMainDish = !TargetDishesIds.Contains(comboProduct.Id.Value);
                                mainGroupId = comboGroup.Id;
                                mainDishGroupId = comboGroup.Id;
                                createdComboType = CreatedComboType.LanviLorWithTriggersLogic;
                                continue;
                            }

                            // Non-trigger groups keep their products sorted by Order; Add throws
                            // if the same group info object appears twice.
                            comboAdditional.Add(comboGroupInfo, comboGroupInfo.Products.OrderBy(p => p.Order).ToList());
                        }
                    }

                    if (mainGroupId == null && createdComboType == CreatedComboType.LanviLorWithTriggersLogic)
                    {
                        PluginContext.Log.Warn($"Can't create dish package for combo product {comboProduct.Id} : {comboProduct.Name}, because the main course id is null and combo type with triggers.");

                        if (Guid.TryParse(comboProduct.ExternalId, out var id))
                        {
                            ClearMenuItemsOnError(id);
                        }
                        else
                        {
                            PluginContext.Log.Warn($"Can't parse  combo product id from ExternalId menu items can be create incorrect!");
                        }

                        continue;
                    }

                    // Both the main dish id and, below, the combo product id are recorded as
                    // triggers, so RemoveTriggerDishesFromMenu later drops both from Dishes.
                    TriggerProductsIds.Add(mainDishTargetId);
                    // Keyed by source action id. A second combo with the same id makes Add throw,
                    // so that combo gets no package while its main dish id is already in
                    // TriggerProductsIds.
                    triggerDishes.Add(comboProduct.ComboAdditionalInfo.SourceActionId, mainDishTargetId);

                    if (targetDishIdsContainsMainDish)
                    {
                        Products.Add(new MenuProductFull(comboProduct, lanviLorMenu));
                    }

                    dishPackages.Add(
                        new DishPackage(comboProduct, comboAdditional,
                            lanviLorMenu.ComboGroups, mainGroupId, mainDishGroupId, createdComboType));

                    TriggerProductsIds.Add(comboInfo.ProductId.Value);

                    // Registers the main group products against this combo before dishes are
                    // built.
                    FillProductsOfMainComboGroupsForLanviLorCombo(comboProduct);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"Generate combo error: {e}\n {JsonConvert.SerializeObject(comboInfo)}");
                }
            }

            // Replaces DishPackages even when the list is empty.
            DishPackages = dishPackages;

            if (dishPackages.Count <= 0)
            {
                return false;
            }

            // When the combo group stays in the menu, its goods are rebuilt from the settings
            // group structure. Only products that are main dishes of a created package are kept,
            // in settings order.
            if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.RemoveComboTriggerGroup))
            {
                var comboMenuGroup = FindMenuGroupById(Groups, groupLanviLorWithCombos.Id);
                if (comboMenuGroup != null)
                    comboMenuGroup.ChildGoods = groupLanviLorWithCombos?.GroupStructure.ProductsInGroup
                        .Where(p => p.ProductId.HasValue &&
                                    triggerDishes.Values.Contains(p.ProductId.Value))
                        .Select(p => new ChildGood(p.ProductId.Value, p.Order)).ToList();
            }

            // For each source action id, every settings group listing a product with that id gets
            // a good for the mapped main dish at the listed order in its menu group, unless a good
            // with the source action id is already there.
            foreach (var dishPackage in triggerDishes)
            {
                var groupsWithTrigger = lanviLorMenu.Groups.Where(g => g.GroupStructure.ProductsInGroup.Any(p => p.ProductId.Equals(dishPackage.Key))).ToList();
                foreach (var groupWithTrigger in groupsWithTrigger)
                {
                    var trg = FindMenuGroupById(Groups, groupWithTrigger.Id);
                    if (trg != null)
                    {
                        if (!trg.ChildGoods.Any(c => c.GoodId.Equals(dishPackage.Key)))
                        {
                            trg.ChildGoods.Add(new ChildGood(dishPackage.Value, groupWithTrigger.GroupStructure.ProductsInGroup.First(p => p.ProductId.Equals(dishPackage.Key)).Order));
                        }
                    }
                }
            }

            // When LanviLor combos are used, the iiko package group and its non-package products are
            // taken out of the menu.
            TryRemoveBizComboFolderAndIncludedDishes();
            // Removes the combo group when its schedules disable it or the setting asks for
            // removal; the packages stay in DishPackages either way.
            if (!MenuLoader.IsGroupEnabledBySchedules(groupLanviLorWithCombos.ExternalId, lanviLorMenu.Schedules) || FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.RemoveComboTriggerGroup))
            {
                TryRemoveComboGroup(Groups, FindMenuGroupById(Groups, groupLanviLorWithCombos.Id));
            }
            return true;
        }

        /// <summary>
        /// Removes the package group named by the PackageGroupId setting, together with its goods
        /// that are not packages. The menu group is found by matching its Description to the front
        /// API group's Number. If none matches, the API group's child products are cleared from the
        /// menu instead and no group is removed. Nothing happens when the setting is empty or the
        /// group is not found.
        /// </summary>
        private void TryRemoveBizComboFolderAndIncludedDishes()
        {
            if (TryGetProductGroupById(FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.PackageGroupId), out var group))
            {
                var groupByPackageGroup = GetComboGroupFromLanviLorMenu(Groups, group.Number);

                if (groupByPackageGroup != null)
                {
                    var removedProducts = groupByPackageGroup.ChildGoods
                        .Where(g => DishPackages.All(d => d.Id != g.GoodId))
                        .Select(g => g.GoodId).ToList();


                    removedProducts.ToList().ForEach(ClearMenuItemsOnError);

                    TryRemoveComboGroup(Groups, groupByPackageGroup);

                    PluginContext.Log.Warn(
                        "Transport combo group and goods: " + string.Join(",", removedProducts) +
                        " from group was removed from menu, because plugin using LanviLor combos");
                }
                else
                {
                    var removedProducts = group.TryGetChildProducts()?
                        .Where(p => DishPackages.All(d => d.Id != p.Id))
                        .Select(p => p.Id).ToList();
                    removedProducts?.ToList().ForEach(ClearMenuItemsOnError);

                    PluginContext.Log.Warn(
                        "Transport products: " + string.Join(",", removedProducts ?? new List<Guid>()) +
                        " from iiko combo group was removed from menu, because plugin using LanviLor combos");
                }
            }
        }

        /// <summary>
        /// Adds this combo id to the list of each product in the combo's main groups, creating
        /// lists as needed and skipping ids already present; products without an id are ignored.
        /// </summary>
        private static void FillProductsOfMainComboGroupsForLanviLorCombo(ProductLanviLor comboProduct)
        {
            foreach (var mainComboGroup in comboProduct.ComboStructure.Groups
                         .Where(g => g.ComboGroupMetaInfo.IsMainGroup))
            {
                foreach (var product in mainComboGroup.Products.Where(p => p.Id.HasValue))
                {
                    if (!ComboIdsByProductId.ContainsKey(product.Id.Value))
                    {
                        ComboIdsByProductId.Add(product.Id.Value, new List<Guid>());
                    }

                    var combos = ComboIdsByProductId[product.Id.Value];
                    if (!combos.Contains(comboProduct.Id.Value))
                    {
                        combos.Add(comboProduct.Id.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Builds packages from TRNClient package specifications whose source action belongs to the
        /// configured program. Settings, client and package group must all be present; a missing
        /// key or organization also clears the package group products from the menu. Each accepted
        /// package maps its trigger dish to the package id, and menu goods are repointed from
        /// trigger to package. Returns true only when at least one package was made.
        /// </summary>
        private bool GeneratePackageUsingTransportCombo(Get.KioskData.Menu.ExternalMenuSettings lanviLorMenu)
        {
            PluginContext.Log.Info("Generating package using TransportCombo...");

            if (string.IsNullOrWhiteSpace(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.TransportApiKey)) ||
                FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.TransportOrganizationId) == Guid.Empty)
            {
                PluginContext.Log.Warn("TransportApiKey is empty, and TransportOrganizationId is default guid. Check config parameters TransportApiKey,TransportOrganizationId. Transport(trigger) combos will not be not generated.");
                TryRemoveBizComboFolderAndIncludedDishes();
                return false;
            }

            if (TRNClient == null)
            {
                return false;
            }

            if (FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.TransportProgramId) == Guid.Empty)
            {
                return false;
            }

            if (FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.PackageGroupId) == Guid.Empty)
            {
                return false;
            }

            // The front API group supplies its Number, which is used to find the menu group, and
            // its child products.
            var groupFounded = TryGetProductGroupById(FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.PackageGroupId), out var group);
            var comboMenuGroup = default(MenuGroup);

            if (groupFounded)
            {
                comboMenuGroup = GetComboGroupFromLanviLorMenu(Groups, group.Number);
                if (comboMenuGroup == null)
                {
                    PluginContext.Log.Warn($"Can't find group by name '{group.Name}'");
                    groupFounded = false;
                }
            }

            // Both requests run even when no package group was found.
            var packageInfo = TRNClient.RequestPackageInfo();
            var orgPrograms = TRNClient.RequestTRNOrgPrograms();

            // Both responses must be present before any package is built.
            if (packageInfo != null && orgPrograms != null && !packageInfo.Equals(null) && !orgPrograms.Equals(null))
            {
                DebugHelper.DumpToFile("trnResponse", packageInfo);

                DebugHelper.DumpToFile("trnOrgProgResponse", orgPrograms);

                var actionsIds = new List<string>();
                // Program ids are compared as strings, so the setting is formatted with
                // Guid.ToString; the action ids of every marketing campaign binding in the
                // matching programs are collected.
                foreach (var program in orgPrograms.Programs.Where(p => p.Id == FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.TransportProgramId).ToString()))
                {
                    foreach (var camp in program.MarketingCampaigns)
                    {
                        foreach (var actionConditionBinding in camp.OrderActionConditionBindings
                                     .Select(o => o.Actions).ToList()
                                     .Select(c => c.Select(a => a.Id)))
                        {
                            actionsIds.AddRange(actionConditionBinding);
                        }
                    }
                }

                if (groupFounded)
                {
                    PluginContext.Log.Info($"Selected package group name: {group.Name} - id: {group.Id}");

                    // Only products in the package group that are also target dishes can become
                    // packages.
                    var productIdsInPackageGroup = group
                        .GetChildProducts().Where(x => TargetDishesIds.Contains(x.Id)).Select(p => p.Id).ToList();


                    var dishPackages = new List<DishPackage>();
                    var targetDishIdByPackages = new Dictionary<Guid, Guid>();
                    foreach (var packageSpecification in packageInfo.Specifications)
                    {
                        // A specification counts only when its source action belongs to the
                        // configured program, its trigger group has a first product, and that
                        // product exists in the settings products.
                        if (actionsIds.Contains(packageSpecification.SourceActionId.ToString()))
                        {
                            var triggerDish = packageSpecification.Groups.FirstOrDefault(g => g.Name.ToLower().Contains("триггер") || g.Name.ToLower().Contains("trigger"))?.Products?.FirstOrDefault();
                            if (triggerDish != null && lanviLorMenu.Products.FirstOrDefault(p => p.Id.Equals(triggerDish.ProductId)) != null)
                            {
                                var dishPackage = new DishPackage(packageSpecification);

                                if (dishPackage.Groups.Any())
                                {
                                    // Trigger ids are recorded even when the checks that follow
                                    // reject the package.
                                    TriggerProductsIds.Add(triggerDish.ProductId);
                                    // Accepted when every non-trigger specification group became a
                                    // package group, no package with the same id and Meta was
                                    // already accepted, and the package id is a targeted product
                                    // of the package group. Example: three groups, one of them a
                                    // trigger, need exactly two package groups.
                                    if (packageSpecification.Groups.Count(g => !g.Name.ToLower().Contains("триггер") && !g.Name.ToLower().Contains("trigger")) == dishPackage.Groups.Count() &&
                                        !dishPackages.Any(d => d.Id == dishPackage.Id && d.Meta.Equals(dishPackage.Meta)) &&
                                        productIdsInPackageGroup.Contains(dishPackage.Id))
                                    {
                                        foreach (var group1 in dishPackage.Groups)
                                        {
                                            if (group1.IsMain)
                                            {
                                                foreach (var product in group1.Dishes)
                                                {
                                                    if (!ComboIdsByProductId.ContainsKey(product.Id))
                                                    {
                                                        ComboIdsByProductId.Add(product.Id, new List<Guid>());
                                                    }

                                                    var combos = ComboIdsByProductId[product.Id];
                                                    if (!combos.Contains(dishPackage.Id))
                                                    {
                                                        combos.Add(dishPackage.Id);
                                                    }
                                                }
                                            }
                                        }

                                        dishPackages.Add(dishPackage);
                                        // The first package per trigger dish wins the mapping;
                                        // later ones are still added to dishPackages but not
                                        // mapped.
                                        if (targetDishIdByPackages.ContainsKey(triggerDish.ProductId))
                                        {
                                            PluginContext.Log.Warn($"Package id: {dishPackage.Id} contains more than " +
                                                                   $"one trigger dish id: {triggerDish.ProductId}");
                                            continue;
                                        }

                                        targetDishIdByPackages.Add(triggerDish.ProductId, dishPackage.Id);
                                    }
                                }
                            }
                        }
                    }

                    DishPackages = dishPackages;

                    // Goods of the package group that are not mapped trigger dishes are removed
                    // from top-level groups. This runs before the package count is checked, so it
                    // also happens when no package was made.
                    var triggerDishesIds = comboMenuGroup.ChildGoods.Where(g => !targetDishIdByPackages.ContainsKey(g.GoodId)).Select(c => c.GoodId).ToHashSet();
                    RemoveNotUsedTriggerDishes(triggerDishesIds);

                    // TRN Package count > 0
                    if (dishPackages.Count > 0)
                    {
                        var obridexGroup = lanviLorMenu.Groups.FirstOrDefault(g => g.Id == comboMenuGroup.Id);
                        if (!FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.RemoveComboTriggerGroup))
                        {
                            // Keeps, in settings order, the products whose id is an accepted
                            // package id; the list becomes null if the settings have no group with
                            // this id.
                            comboMenuGroup.ChildGoods = obridexGroup?.GroupStructure.ProductsInGroup
                                .Where(p => p.ProductId.HasValue &&
                                            targetDishIdByPackages.Values.Contains(p.ProductId.Value))
                                .Select(p => new ChildGood(p.ProductId.Value, p.Order)).ToList();
                        }

                        // Set goodId targetDishId
                        foreach (var dishPackage in targetDishIdByPackages)
                        {
                            foreach (var groupWithoutProduct in Groups.ToList()
                                         .Where(g => g.ChildGoods.Any(c => c.GoodId.Equals(dishPackage.Key))))
                            {
                                var productChild =
                                    groupWithoutProduct.ChildGoods.FirstOrDefault(c => c.GoodId.Equals(dishPackage.Key));
                                if (productChild != null)
                                {
                                    productChild.GoodId = dishPackage.Value;
                                }
                            }
                        }


                        // Trigger products found in the front API with a price above zero are
                        // removed from the goods of top-level groups; products that are not found
                        // are ignored.
                        var t = new { WrongPriceInIikoTriggerDish = TriggerProductsIds.Select(x => PluginContext.Operations.TryGetProductById(x)).Where(x => x != null && x.Price > 0).Select(p => new { p.Id, p.Name }).ToList() };
                        if (t.WrongPriceInIikoTriggerDish.Count > 0)
                        {
                            PluginContext.Log.Warn($"Remove trigger dishes with wrong price in iiko was less great 0 {string.Join("  ", t.WrongPriceInIikoTriggerDish)}");
                            foreach (var groupWithFaultProduct in Groups
                                         .Where(g => g.ChildGoods
                                             .Any(p => t.WrongPriceInIikoTriggerDish
                                                 .Any(d => d.Id.Equals(p.GoodId))))
                                         .ToList())
                            {
                                groupWithFaultProduct.ChildGoods
                                    .RemoveAll(p => t.WrongPriceInIikoTriggerDish
                                        .Any(d => d.Id.Equals(p.GoodId)));
                            }
                        }

                        // remove source combo group
                        if (FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.RemoveComboTriggerGroup))
                        {
                            TryRemoveComboGroup(Groups, comboMenuGroup);
                        }

                        return true;
                    }

                    // With no package, the package group is removed and the menu continues without
                    // packages.
                    TryRemoveComboGroup(Groups, comboMenuGroup);
                    PluginContext.Log.Warn("Failed to collect combo because packages contains zero dishes.");

                    return false;
                }

                PluginContext.Log.Warn("Not loading packages due to insufficient package group.");

                return false;
            }

            // Reached when either response is missing; comboMenuGroup is null unless the package
            // group was found in the menu.
            TryRemoveComboGroup(Groups, comboMenuGroup);
            PluginContext.Log.Warn("Failed to collect combo because no information was received from iikoTRN.");

            return false;
        }

        /// <summary>
        /// Removes the given ids from the goods of top-level groups only, logging each group and
        /// then the full set of removed ids; an empty set does nothing.
        /// </summary>
        private void RemoveNotUsedTriggerDishes(HashSet<Guid> idsForDelete)
        {
            if (idsForDelete.Count == 0)
            {
                return;
            }

            var removedIds = new HashSet<Guid>();
            foreach (var group in Groups)
            {

                var removedProductIds = group.ChildGoods
                    .Where(p => idsForDelete.Contains(p.GoodId))
                    .Select(p => p.GoodId).ToList();

                if (removedProductIds.Count == 0)
                {
                    continue;
                }

                var removedCount = group.ChildGoods.RemoveAll(p => idsForDelete.Contains(p.GoodId));
                if (removedCount > 0)
                {
                    foreach (var id in removedProductIds)
                    {
                        removedIds.Add(id);
                    }

                    PluginContext.Log.Warn($"Group '{group.Name}' ({group.Id}): removed {removedCount} trigger dishes: {string.Join(",", removedProductIds)}");
                }
            }

            if (removedIds.Count > 0)
            {
                PluginContext.Log.Warn($"Removed trigger dishes (actual): {string.Join(",", removedIds)}");
            }
        }

        /// <summary>
        /// Returns false for an empty id, for a group the front API does not return, or for any
        /// exception from the lookup, which is logged; productGroup is null in each of these cases.
        /// </summary>
        public bool TryGetProductGroupById(Guid id, out IProductGroup productGroup)
        {
            productGroup = null;
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    return false;
                }

                productGroup = PluginContext.Operations.TryGetProductGroupById(id);

                if (productGroup == null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Unable to get combo group with id - {id}. Error: {e.Message}");
                return false;
            }
        }
    }
}
