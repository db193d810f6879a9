/*
 * Single entry point that starts the plugin's services.
 */
namespace ObriRel.Front.Kiosk.Interfaces;

public interface IPluginServicesInitializer
{
    void Start();
}
