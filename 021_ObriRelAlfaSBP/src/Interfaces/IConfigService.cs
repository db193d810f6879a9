/*
 * Event handlers for the plugin configuration manager: one receives log messages with a level and
 * an exception, the other reacts to a saved configuration.
 */
using System;

namespace ObriRel.AlfaSBP.Interfaces
{
    public interface IConfigService
    {
        void OnLogMessagePrint(object sender, (Get.Component.PluginConfigManager.LogLevel, string, Exception) e);
        void OnConfigurationChanged(object sender, Get.Component.PluginConfigManager.Events.ConfigurationSavedEventArgs e);
    }
}
