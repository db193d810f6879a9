// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using System;
using FenvoDex.OrdersStorageCells.Data.DTO.Config;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

internal interface IConfigService
{
    void CheckSettings();
    PluginSettings Get();
    V Get<V>(Func<PluginSettings, V> selector);
    void Save();
    void Update(Action<PluginSettings> update);
    void Update<V>(Action<PluginSettings, V> setter, V value);
}
