/*
 * Runs the kiosk plugin's setup lookups: it picks a default delivery product, registers the kiosk
 * payment processor and finds its payment type. Each of these throws ApplicationException when it
 * cannot be set up. The product search falls back through the configured id, then cached-menu
 * products, then all active products. A candidate counts only if a menu section containing it
 * lists the host terminal group's default table.
 */
using System;
using System.Linq;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk
{
    public class ValidateHelper
    {
        public static IProduct TryGetDefaultDeliveryProduct()
        {
            IProduct defaultDeliveryProduct = null;
            // An unset configured id skips this stage and goes straight to the fallback searches.
            if (Settings.Default.DefaultDeliveryProductId != Guid.Empty)
            {
                var foundProduct = PluginContext.Operations.GetActiveProducts()
                    .FirstOrDefault(x => x.Id == Settings.Default.DefaultDeliveryProductId);
                if (foundProduct != null && CheckDefaultDeliveryProductValidForKiosks(foundProduct))
                {
                    defaultDeliveryProduct = foundProduct;
                }
            }

            // Also reached when no id was configured, so the log line below does not by itself
            // mean the configured id was wrong.
            if (defaultDeliveryProduct == null)
            {
                PluginContext.Log.Info($"Can't use default delivery product from config {Settings.Default.DefaultDeliveryProductId}");
                PluginContext.Log.Info($"Starting check from cached products");
                // Candidates must be active, have a fixed price, have no template or scale, have a
                // type no later than Dish in the enum, and have no simple or group modifiers in
                // the plugin price category. They must also be in the cached menu. The first one
                // in GetActiveProducts order that passes the table check wins.
                foreach (var iProduct in PluginContext.Operations.GetActiveProducts()
                             .Where(p => !p.CanSetOpenPrice && p.IsActive && p.Template == null && p.Scale == null &&
                                         p.Type <= ProductType.Dish && !p.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).Any()
                                         && !p.GetGroupModifiers(FenvoDexPlugin.PriceCategory).Any() && MenuLoader.CachedMenu.Products.Any(c => c.Id == p.Id)))
                {
                    if (CheckDefaultDeliveryProductValidForKiosks(iProduct))
                    {
                        defaultDeliveryProduct = iProduct;
                        break;
                    }
                }
            }
            if (defaultDeliveryProduct == null)
            {
                PluginContext.Log.Info($"Can't use default delivery product cached products");
                PluginContext.Log.Info($"Starting check from all products");
                // Same filter without the cached-menu condition, so a product outside the kiosk
                // menu can be chosen here.
                foreach (var iProduct in PluginContext.Operations.GetActiveProducts()
                             .Where(p => !p.CanSetOpenPrice && p.IsActive && p.Template == null && p.Scale == null &&
                                         p.Type <= ProductType.Dish && !p.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).Any()
                                         && !p.GetGroupModifiers(FenvoDexPlugin.PriceCategory).Any()))
                {
                    if (CheckDefaultDeliveryProductValidForKiosks(iProduct))
                    {
                        defaultDeliveryProduct = iProduct;
                        break;
                    }
                }
            }

            if (defaultDeliveryProduct == null)
            {
                // Reached only when no filtered active product sits in a menu section covering the
                // default table.
                throw new ApplicationException("Could not find default delivery product!");
            }
            PluginContext.Log.Info($"Default delivery product: {defaultDeliveryProduct.Name} - {defaultDeliveryProduct.Id}");
            
            return defaultDeliveryProduct;
        }

        private static bool CheckDefaultDeliveryProductValidForKiosks(IProduct defaultDeliveryProduct)
        {
            PluginContext.Log.Info($"Trying to check default delivery product {defaultDeliveryProduct.Name} {defaultDeliveryProduct.Id}");
            
            // Gathers the table ids of every menu section that includes the product; a product in
            // no section gives an empty list and is rejected.
            var tables = PluginContext.Operations.GetIncludedInMenuSectionsByProduct(defaultDeliveryProduct)
                .SelectMany(t => t.Tables).Select(i => (Guid)i.Id).ToList();
            
            var currentGroup = PluginContext.Operations.GetHostTerminalsGroup();
            // Valid only when one of those tables is the default table of the terminal group this
            // plugin runs on.
            var isDefaultDeliveryProductValid = tables.Any(t => t == currentGroup.DefaultTable.Id);
            
            PluginContext.Log.Info($"Product {(isDefaultDeliveryProductValid ? "valid" : "not valid")} for default delivery");
            return isDefaultDeliveryProductValid;
        }

        internal static IDisposable TryRegisterPaymentProcessor(KioskPaymentProcessor kioskPaymentProcessor)
        {
            try
            {
                // The caller receives the IDisposable that RegisterPaymentSystem returns for this
                // registration.
                return PluginContext.Operations.RegisterPaymentSystem(kioskPaymentProcessor, false, FiscalPaymentTypeGroup.UseExtension);
            }
            catch (LicenseRestrictionException ex)
            {
                // Both catch branches log and wrap the error the same way, keeping only its
                // message; the original exception is not attached as the inner exception.
                PluginContext.Log.Error(ex.Message);
                throw new ApplicationException($"Can't register payment processor, because {ex.Message}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
                throw new ApplicationException($"Can't register payment processor, because {ex.Message}");
            }
        }

        internal static IPaymentType TryGetDefaultPaymentType(KioskPaymentProcessor kioskPaymentProcessor)
        {
            // The default is simply the first active payment type for this processor's key, in
            // whatever order the API returns them.
            var result = PluginContext.Operations.GetActivePaymentTypes(kioskPaymentProcessor.PaymentSystemKey).FirstOrDefault();
            if (result == null)
            {
                PluginContext.Log.Error("Default Payment was not loaded");
                // Besides logging, puts an error message in the front application before throwing,
                // so startup does not fail silently.
                PluginContext.Operations.AddErrorMessage(Resources.DefaultPaymentLoadErrorMessage, "FenvoDex");
                throw new ApplicationException("The payment type is not configured!");
            }

            PluginContext.Log.Info($"Default payment: {result.Name} - {result.Id}");
            return result;
        }
    }
}
