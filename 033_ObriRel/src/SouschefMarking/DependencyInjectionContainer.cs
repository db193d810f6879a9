/*
 * Registers the plugin's logger, view-model factories, window display, web socket client, caches,
 * marking and payment helpers and settings as singletons in a static service provider. Other
 * classes resolve them through GetService, and Initialize must run before any resolution.
 */
using ObriRel.SouschefMarking.WebSocket;
using ObriRel.SouschefMarking.WPF.Factory;
using ObriRel.SouschefMarking.WPF.Factory.Notification;
using Microsoft.Extensions.DependencyInjection;
using System;
using ObriRel.SouchiefMarking.WPF.View;
using Resto.Front.Api;

namespace ObriRel.SouschefMarking
{
    public static class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var services = new ServiceCollection();

            // The factory reads PluginContext.Log when the logger is first resolved, not at
            // registration, so the plugin context must be usable by then.
            services.AddSingleton<ILogSousChefMarkingPlugin>(_ => new LogWrapper(PluginContext.Log));
            services.AddSingleton<IMarkingScanningViewModelFactory, MarkingScanningViewModelFactory>();
            services.AddSingleton<IDialogResultViewModelFactory, DialogResultViewModelFactory>();
            services.AddSingleton<INotificationViewModelFactory, NotificationViewModelFactory>();

            services.AddSingleton<IWindowsShower, WindowsShower>();
            services.AddSingleton<IWebSocketClient, WebSocketClient>();

            services.AddSingleton<IMarkedKitchenOrdersItemCache, MarkedKitchenOrdersItemCache>();
            services.AddSingleton<IConfirmedProcessedKitchenOrdersCache, ConfirmedProcessedKitchenOrdersCache>();
            services.AddSingleton<IMarkingProductHelper, MarkingProductHelper>();
            services.AddSingleton<IOrderPaymentHandler, OrderPaymentHandler>();
            services.AddSingleton<ISettingsProvider, SettingsProvider>();

            // Calling Initialize again replaces the provider, so services resolved afterwards are
            // new singleton instances.
            _serviceProvider = services.BuildServiceProvider();
        }

        public static T GetService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
            }

            // Returns null for a type that was never registered rather than throwing.
            return _serviceProvider.GetService<T>();
        }
    }
}
