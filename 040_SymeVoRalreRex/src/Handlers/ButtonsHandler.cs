using System;
using System.Reactive.Disposables;
using Resto.Front.Api;
using SymeVo.RalreRex.Helpers;

namespace SymeVo.RalreRex.Handlers
{
    /// <summary>
    /// Registers the plugin's buttons: the bouquet list and the builder on the order edit screen,
    /// the test bouquet, the test label and the reference-data dump in the plugins menu. Disposing
    /// removes them.
    /// </summary>
    internal class ButtonsHandler : IDisposable
    {
        private readonly CompositeDisposable _buttons;

        public ButtonsHandler()
        {
            _buttons = new CompositeDisposable
            {
                PluginContext.Operations.AddButtonToOrderEditScreen("Букеты", x => WpfHelper.Instance.ShowBouquets(x)),
                PluginContext.Operations.AddButtonToOrderEditScreen("Создать букет", x => WpfHelper.Instance.CreateBouquet(x)),
                PluginContext.Operations.AddButtonToPluginsMenu("SymeVo.RalreRex: тестовый букет", x => TestHandler.TryStartTest(x)),
                PluginContext.Operations.AddButtonToPluginsMenu("SymeVo.RalreRex: тестовая этикетка", x => TestHandler.TryStartPrint(x)),
                PluginContext.Operations.AddButtonToPluginsMenu("SymeVo.RalreRex: данные для настройки в лог", x => PluginSettingsHelper.PrintAllDataForSetting(x)),
            };
        }

        public void Dispose() => _buttons.Dispose();
    }
}
