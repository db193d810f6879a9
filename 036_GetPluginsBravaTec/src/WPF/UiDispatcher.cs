/*
 * Runs delegates on a dedicated WPF UI thread. The static constructor starts an STA thread that
 * hosts an Application kept alive until explicit shutdown. It then waits for that Application's
 * Startup event, so a dispatcher exists before any callback is passed to it.
 */
using System;
using System.Threading;
using System.Windows;

namespace Get.Plugins.BravaTec.WPF
{
    public class UiDispatcher
    {
        static UiDispatcher()
        {
            Initialize();
        }
        public static void DispatcherCallback(Action Callback)
        {
            if (Application.Current?.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(Callback);
        }
        public static T DispatcherCallback<T>(Func<T> Callback)
        {
            // With no current Application or dispatcher, the callback is not run and default(T) is
            // returned, for example null or 0.
            if (Application.Current?.Dispatcher == null)
                return default(T);
            else
                return Application.Current.Dispatcher.Invoke<T>(Callback);
        }
        private static void Initialize()
        {
            using (var uiThreadStartedSignal = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    StartupEventHandler startupHandler = null;
                    startupHandler = (d, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= startupHandler;
                    };
                    app.Startup += startupHandler;

                    app.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Blocks until Startup fires on the new thread; the signal is disposed only after
                // this returns.
                uiThreadStartedSignal.WaitOne();
            }
        }
    }
}
