using Resto.Front.Api;

namespace SymeVo.RalreRex.WPFs.BouquetBuilder
{
    /// <summary>
    /// The wait notice shown while the builder talks to the server: raised to whoever listens
    /// (OnLoadWait) and written to the log.
    /// </summary>
    internal partial class BouquetBuilderViewModel
    {
        private void ShowLoadScreen(string message)
        {
            PluginContext.Log.Info(message);
            OnLoadWait?.Invoke(message);
        }

        private void CloseLoadScreen()
        {
            OnLoadWait?.Invoke(null);
        }
    }
}
