using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using static ObriRel.TinkoffSBP.Core.JsonConfig;

namespace ObriRel.TinkoffSBP.Helpers
{
    internal static class PluginSettingsHelper
    {
        /// <summary>
        /// The configured payment type among the enabled, visible ones of this payment system, else
        /// the first of them; false when there is none.
        /// </summary>
        internal static bool TryGetPayment(out IPaymentType paymentType)
        {
            paymentType = null;
            try
            {
                var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(TinkoffSBPPlugin.TinkoffPaymentProcessor.PaymentSystemKey)
                    ?.Where(x => x.IsEnabled && !x.IsHidden).ToList();
                if (paymentTypes == null || paymentTypes.Count == 0)
                {
                    PluginContext.Log.Error("There are no payment types configured. Or are they removed or hidden.");
                    return false;
                }

                var paymentTypeId = PluginConfigService.Get().PaymentTypeId;
                paymentType = paymentTypes.FirstOrDefault(x => x.Id == paymentTypeId) ?? paymentTypes.First();
                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                return false;
            }
        }

        /// <summary>Credentials of the user whose PIN is configured; false when the PIN is empty or wrong.</summary>
        internal static bool TryGetCredentials(out ICredentials credentials)
        {
            credentials = null;
            try
            {
                var pin = PluginConfigService.Get().IikoPin;
                if (string.IsNullOrEmpty(pin))
                    return false;
                credentials = PluginContext.Operations.AuthenticateByPin(pin);
                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e.Message}");
                return false;
            }
        }
    }
}
