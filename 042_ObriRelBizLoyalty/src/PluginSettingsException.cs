using System;

namespace ObriRel.BizLoyalty
{
    /// <summary>
    /// A plugin setting, or the host data it names, is missing or wrong.
    /// </summary>
    [Serializable]
    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message) { }
    }
}
