using System.IO;
using Get.Common.Cache;
using Get.Plugins.StoreCheck.DB;
using Get.Plugins.StoreCheck.Handlers;
using Resto.Front.Api;

namespace Get.Plugins.StoreCheck
{
    /// <summary>
    /// Opens the plugin's cache (assembly charts and their products) and refreshes it from the back
    /// office at start.
    /// </summary>
    public class StoreCheckPlugin : IFrontPlugin
    {
        private readonly DataBase _db;

        public StoreCheckPlugin()
        {
            _db = new DataBase(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "StoreCheck.db"));
            AssemblyChartColl.CreateCollection(_db);
            ChartProductColl.CreateCollection(_db);
            AssemblyChartsHandler.UpdateAssemblyCharts();
        }

        public void Dispose() => _db.Dispose();
    }
}
