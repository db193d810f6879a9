/*
 * Declares the JSON-RPC calls that return the kiosk's visual theme and configuration.
 */
using Get.KioskData.Menu;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface ISettingsService : IJsonRpcService
    {
        VisualConfig GetTheme();

        SSTConfig GetConfig();
    }
}
