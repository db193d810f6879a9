// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

internal interface IPluginBackgroundServiceInitializer
{
    void Initialize();
}
