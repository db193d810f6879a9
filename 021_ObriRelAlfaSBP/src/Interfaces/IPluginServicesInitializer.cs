/*
 * Starts the plugin's services; as an IDisposable, it is released through Dispose.
 */
using System;

namespace ObriRel.AlfaSBP.Interfaces
{
    public interface IPluginServicesInitializer : IDisposable
    {
        void Start();
    }
}
