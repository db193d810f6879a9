/*
 * Extension methods that decide which tables and products count as visible. The decision uses the
 * restaurant sections, the host terminals group, and the tables in the plugin config. A product is
 * visible when one of its menu sections belongs to this terminals group, appears among the
 * restaurant sections, and shares at least one table with the configured tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Front.Kiosk.iiko
{
    static class OperationServiceExtensions
    {
        /// <summary>
        /// Keeps only tables that are listed in at least one restaurant section.
        /// </summary>
        public static List<ITable> GetVisibleTables(this IOperationService operationService)
        {
            var sections = operationService.GetRestaurantSections();
            return operationService
                .GetTables()
                .Where(t => sections.Any(s => s.Tables.Any(st => st.Id == t.Id)))
                .ToList();
        }

        /// <summary>
        /// Read once when the class is first initialized, so PluginContext must already be usable
        /// by then.
        /// </summary>
        private static readonly Guid _terminalsGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;

        /// <summary>
        /// Inactive products are skipped. The section-name lists are used only for the debug dump;
        /// callers get just the product ids, each once.
        /// </summary>
        public static List<Guid> GetVisibleProducts(this IOperationService operationService)
        {
            var products = operationService.GetAllProducts()
                .Where(p => p.IsActive)
                .ToList();

            var sections = operationService.GetRestaurantSections();
            var tables = Services.ConfigStorage.GetTablesFromConfigs();

            var visibleProducts = new Dictionary<Guid, List<string>>();

            foreach (var product in products)
            {
                // When the ShowAllModifiers setting is on, active modifiers bypass the section and
                // table checks.
                if (product.Type == ProductType.Modifier &&
                    Properties.Settings.Default.ShowAllModifiers)
                {
                    visibleProducts[product.Id] = new List<string>();
                    continue;
                }

                var includedSections = operationService
                    .GetIncludedInMenuSectionsByProduct(product)
                    .Where(x => x.TerminalsGroup.Id.Equals(_terminalsGroupId));

                foreach (var section in includedSections)
                {
                    var sectionTableIds = section.Tables.Select(x => x.Id);
                    
                    // A section with no table in common with the configured tables is ignored,
                    // even if the product is in its menu.
                    var hasCommonTables = sectionTableIds.Intersect(tables).Any();
                    var sectionIsVisible = sections.Contains(section);

                    if (!hasCommonTables || !sectionIsVisible) continue;
                    
                    if (!visibleProducts.ContainsKey(product.Id))
                    {
                        visibleProducts[product.Id] = new List<string> { section.Name };
                    }
                    else
                    {
                        visibleProducts[product.Id].Add(section.Name);
                    }


                }
            }
            
            DebugHelper.DumpToFile("visibleProducts", visibleProducts);

            return visibleProducts.Keys.ToList();
        }

        /// <summary>
        /// Looser than GetVisibleProducts. It ignores IsActive, the configured tables and the
        /// modifier setting, and only requires one section of this terminals group among the
        /// restaurant sections.
        /// </summary>
        public static bool CheckProductVisibility(this IOperationService operationService, IProduct product)
        {
            var sections = operationService.GetRestaurantSections();

            return operationService
                .GetIncludedInMenuSectionsByProductForCurrentGroup(product)
                .Any(s => sections.Contains(s));
        }
        
        private static IEnumerable<IRestaurantSection> GetIncludedInMenuSectionsByProductForCurrentGroup(this IOperationService operationService, IProduct product)
        {
            return operationService
                .GetIncludedInMenuSectionsByProduct(product)
                .Where(x => x.TerminalsGroup.Id.Equals(_terminalsGroupId));
        }
    }
}
