/*
 * A single Start entry point used to launch a background service.
 */
namespace ObriRel.WebArrivals.Interfaces;

public interface IPluginBackgroundServiceInitializer
{
    void Start();
}
