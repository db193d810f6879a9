using System.Linq;
using Resto.Front.Api.Attributes;

namespace ObriRel.Front.Kiosk
{
    public class PluginLicenses
    {
        public const int FenvoDex = 36031418;
        public const int ConnectorForFenvoDex = 36073118;
        public const int FenvoDexMini = 36082618;
        public const int ApiPayment = 21016318;

        
        /// <summary>
        /// Reads ModuleId from the PluginLicenseModuleId attribute on FenvoDexPlugin. Returns null
        /// when the attribute is absent.
        /// </summary>
        public static int? GetCurrentLicenseModuleId()
        {
            // Получаем атрибут из текущего класса плагина
            var attr = typeof(FenvoDexPlugin).GetCustomAttributes(typeof(PluginLicenseModuleIdAttribute), false).FirstOrDefault() as PluginLicenseModuleIdAttribute;

            return attr?.ModuleId; // Возвращаем ID из атрибута
        }
    }
}
