/*
 * Extension methods over the host operation service decide which tables and products the kiosk
 * exposes, and authenticate the plugin user. Product visibility comes from menu sections limited
 * to the host terminal group. GetVisibleProducts also requires such a section to contain a table
 * from the stored configuration. The terminal group id is read once, when the class is first
 * touched, so PluginContext must be initialised by then; both credential methods read the PIN from
 * global settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.iiko;

namespace ObriRel.Front.Kiosk.Extensions
{
    public static class OperationServiceExtensions
    {
        private static readonly Guid _terminalsGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;

        private const string DefaultPluginUserPin = "12344321";

        public static List<ITable> GetVisibleTables(this IOperationService operationService)
        {
            // Keeps a table only if some section lists a table with the same Id.
            var section = operationService.GetRestaurantSections();
            return operationService.GetTables()
                .Where(t => section.Any(s => s.Tables.Any(st => st.Id == t.Id)))
                .ToList();
        }

        /// <summary>
        /// Список доступных для продажи на киоске продуктов
        /// </summary>
        public static List<Guid> GetVisibleProducts(this IOperationService operationService)
        {
            var products = operationService.GetAllProducts().Where(p => p.IsActive).ToList();

            var sections = operationService.GetRestaurantSections();
            var tablesFromConfig = ConfigStorage.GetTablesFromConfigs();

            // Maps each visible product to the names of the sections that qualified it; the names
            // only go to the debug dump, while the result uses just the keys.
            var visibleProductIds = new Dictionary<Guid, List<string>>();

            foreach (var product in products)
            {
                // Modifiers are visible unconditionally, with no section check.
                if (product.Type == ProductType.MODIFIER)
                {
                    visibleProductIds[product.Id] = new List<string>();
                    continue;
                }

                var includedSections = operationService.GetIncludedInMenuSectionsByProductForCurrentGroup(product);

                foreach (var section in includedSections)
                {
                    // For example, a section with tables {A, B} qualifies when the configured
                    // tables are {B}; a product with no qualifying section never gets a key and is
                    // left out.
                    if (section.Tables.Select(x => x.Id).Intersect(tablesFromConfig).Any() && sections.Contains(section))
                    {
                        if (!visibleProductIds.ContainsKey(product.Id))
                        {
                            visibleProductIds[product.Id] = new List<string> { section.Name };
                        }
                        else
                        {
                            visibleProductIds[product.Id].Add(section.Name);
                        }
                    }
                }
            }

            DebugHelper.DumpToFile("visibleProducts", visibleProductIds);
            return visibleProductIds.Keys.ToList();
        }

        public static bool CheckProductVisibility(this IOperationService operationService, IProduct product)
        {
            var sections = operationService.GetRestaurantSections();
            var productSections = operationService.GetIncludedInMenuSectionsByProductForCurrentGroup(product);

            // Unlike GetVisibleProducts, this ignores the configured tables and gives modifiers no
            // special case.
            return productSections.Any(s => sections.Contains(s));
        }

        private static IEnumerable<IRestaurantSection> GetIncludedInMenuSectionsByProductForCurrentGroup(this IOperationService operationService, IProduct product)
        {
            return operationService.GetIncludedInMenuSectionsByProduct(product).Where(x => x.TerminalsGroup.Id.Equals(_terminalsGroupId));
        }

        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            // An extension method can be invoked on a null reference, hence the explicit check.
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            try
            {
                // The PIN is reread from settings on every call; only AuthenticationException is
                // logged, and throw; keeps its stack trace.
                return operationService.AuthenticateByPin(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.iikoPin));
            }
            catch (AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }

        public static bool IsDefaultPluginUser()
        {
            // Ordinal case-insensitive comparison; a null configured PIN gives false.
            return string.Equals(DefaultPluginUserPin, FenvoDexPlugin.GlobalSettings.Get<string>(s => s.iikoPin),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
