using System;
using System.Linq;
using Resto.Data;
using Resto.Framework.Data;

namespace ObriRel.Back.Kiosk.AssemblySettings
{
    /// <summary>Checks that the kiosk settings records can be read before the section is shown.</summary>
    public static class SettingsLoader
    {
        public static bool LoadConfig()
        {
            try
            {
                // Reading fails when the settings records can't be had; the record of this plugin itself
                // may be missing yet (the tabs create it when they first save).
                EntityManager.INSTANCE.GetAll<PluginSettings>().Count(s => s.PluginKey == ConfigurationPlugin.AssemblyId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
