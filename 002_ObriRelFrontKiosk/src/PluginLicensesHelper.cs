/*
 * Reads the license module id declared by PluginLicenseModuleIdAttribute on FenvoDexPlugin.
 */
namespace ObriRel.Front.Kiosk
{
    using System.Linq;

    using Resto.Front.Api.Attributes;


    public static class PluginLicensesHelper
    {
        public static int? GetCurrentLicenseModuleId()
        {
            var customAttributes = typeof(FenvoDexPlugin).GetCustomAttributes(typeof(PluginLicenseModuleIdAttribute), false);
            // With no such attribute, FirstOrDefault yields null and the method returns null.
            var attribute = customAttributes.FirstOrDefault() as PluginLicenseModuleIdAttribute;
            return attribute?.ModuleId;
        }
    }
}
