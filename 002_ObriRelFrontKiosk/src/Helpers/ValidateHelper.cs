/*
 * Finds the product the plugin uses as its default delivery item, and wraps registration of the
 * kiosk payment system and the lookup of its payment type so that failures are logged and rethrown
 * as ApplicationException. The delivery search tries three steps in order: the configured product
 * id, then qualifying active products that appear in the cached menu, then any qualifying active
 * product. Every candidate must also appear in a menu section that includes the host terminal
 * group's default table. If none of the three steps finds a product, an exception is thrown.
 */
namespace ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.iiko;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Properties = Kiosk.Properties.Resources;

/// <summary>
/// Contains methods for processing/validate stuff
/// </summary>
public class ValidateHelper
{
    /// <summary>
    /// The static field is read once, when the class is first used, so later changes to this
    /// setting are not seen here.
    /// </summary>
    private static readonly Guid _defaultDeliveryProductId = FenvoDexPlugin.GlobalSettings.Get(s => s.DefaultDeliveryProductId);

    /// <summary>
    /// Returns default delivery product
    /// </summary>
    public static IProduct TryGetDefaultDeliveryProduct()
    {
        IProduct product = null;

        // An empty configured id skips straight to the fallback searches.
        if (_defaultDeliveryProductId != Guid.Empty)
        {
            var productInner = PluginContext.Operations.GetActiveProducts().FirstOrDefault(x => x.Id == _defaultDeliveryProductId);
            if (productInner is not null && CheckDefaultDeliveryProductValidForKiosks(productInner))
            {
                product = productInner;
            }
        }

        if (product is null)
        {
            PluginContext.Log.Info($"Can't use default delivery product from config {_defaultDeliveryProductId}");

            PluginContext.Log.Info($"Starting check from cached products");
            // Candidates have no open price, no template and no scale, and no simple or group
            // modifiers in the plugin's price category. Type <= ProductType.Dish compares enum
            // values, so Dish and any type declared before it pass.
            List<IProduct> notModifierProducts = PluginContext.Operations
                .GetActiveProducts()
                .Where(p => !p.CanSetOpenPrice
                    && p.IsActive
                    && p.Template is null
                    && p.Scale is null
                    && p.Type <= ProductType.Dish
                    && !p.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).Any()
                    && !p.GetGroupModifiers(FenvoDexPlugin.PriceCategory).Any()
                    && MenuLoader.CachedMenu.Products.Any(c => c.Id == p.Id))
                .ToList();

            // The first candidate, in the order GetActiveProducts returns, that passes the table
            // check is chosen.
            for (int i = 0; i < notModifierProducts.Count; i++)
            {
                if (CheckDefaultDeliveryProductValidForKiosks(notModifierProducts[i]))
                {
                    product = notModifierProducts[i];
                    break;
                }
            }
        }

        if (product is null)
        {
            PluginContext.Log.Info($"Can't use default delivery product cached products");

            PluginContext.Log.Info($"Starting check from all products");
            // This is the same filter as the previous step, minus the requirement to appear in the
            // cached menu.
            List<IProduct> notModifierProducts = PluginContext.Operations
                .GetActiveProducts()
                .Where(p => !p.CanSetOpenPrice
                    && p.IsActive
                    && p.Template is null
                    && p.Scale is null
                    && p.Type <= ProductType.Dish
                    && !p.GetSimpleModifiers(FenvoDexPlugin.PriceCategory).Any()
                    && !p.GetGroupModifiers(FenvoDexPlugin.PriceCategory).Any())
                .ToList();

            for (int i = 0; i < notModifierProducts.Count; i++)
            {
                if (CheckDefaultDeliveryProductValidForKiosks(notModifierProducts[i]))
                {
                    product = notModifierProducts[i];
                    break;
                }
            }
        }

        // Reached only when all three steps found nothing.
        if (product is null)
            throw new ApplicationException("Could not find default delivery product!");

        PluginContext.Log.Info($"Default delivery product: {product.Name} - {product.Id}");
        return product;
    }

    /// <summary>
    /// Checks whether the default delivery product is present in the menu of one of the kiosk terminals.
    /// </summary>
    private static bool CheckDefaultDeliveryProductValidForKiosks(IProduct defaultDeliveryProduct)
    {
        PluginContext.Log.Info($"Trying to check default delivery product {defaultDeliveryProduct.Name} {defaultDeliveryProduct.Id}");

        // Collects the ids of every table in every menu section that includes the product; the
        // product is valid if any of them is the host group's default table, for example tables
        // T1, T2, T3 with default T3 gives true.
        List<Guid> tables = PluginContext.Operations.GetIncludedInMenuSectionsByProduct(defaultDeliveryProduct)
            .SelectMany(t => t.Tables)
            .Select(i => i.Id)
            .ToList();

        var curGroup = PluginContext.Operations.GetHostTerminalsGroup();
        var res = tables.Any(t => t == curGroup.DefaultTable.Id);

        PluginContext.Log.Info("Product " + (res ? "valid" : "not valid") + " for default delivery");
        return res;
    }

    internal static IDisposable TryRegisterPaymentProcessor(KioskPaymentProcessor kioskPaymentProcessor)
    {
        try
        {
            // The IDisposable returned by the API goes straight to the caller, which holds it.
            return PluginContext.Operations.RegisterPaymentSystem(kioskPaymentProcessor);
        }
        catch (LicenseRestrictionException ex)
        {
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
        // The first active payment type for the processor's key is used; if several exist, the
        // choice follows the order the API returns them in.
        var paymentType = PluginContext.Operations.GetActivePaymentTypes(kioskPaymentProcessor.PaymentSystemKey)
            .FirstOrDefault();
        if (paymentType is null)
        {
            PluginContext.Log.Error("Default Payment was not loaded");
            // The operator is shown an error message as well as the log entry before the exception
            // is thrown.
            PluginContext.Operations.AddErrorMessage(Properties.DefaultPaymentLoadErrorMessage, "FenvoDex");
            throw new ApplicationException($"The payment type is not configured!");
        }

        PluginContext.Log.Info($"Default payment: {paymentType.Name} - {paymentType.Id}");
        return paymentType;
    }
}
