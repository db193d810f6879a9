/*
 * Runs a WPF Application on its own STA thread and marshals callbacks onto that thread
 * synchronously.
 */
using System;
using System.Threading;
using System.Windows;

namespace ObriRel.Front.Kiosk.WPF
{
    public class UiDispatcher
    {
        /// <summary>
        /// The first use of the class starts the UI thread, so that first DispatcherCallback call
        /// blocks until the thread is running.
        /// </summary>
        static UiDispatcher()
        {
            Initialize();
        }

        public static void DispatcherCallback(Action Callback)
        {
            // When there is no current Application or dispatcher, the callback is skipped, and the
            // generic overload returns default.
            if (Application.Current?.Dispatcher == null)
            {
                return;
            }
           
            Application.Current.Dispatcher.Invoke(Callback);
        }

        public static T DispatcherCallback<T>(Func<T> Callback)
        {
            if (Application.Current?.Dispatcher == null)
            {
                return default;
            }

            return Application.Current.Dispatcher.Invoke(Callback);
        }

        private static void Initialize()
        {
            using var uiThreadStartedSignal = new ManualResetEvent(false);
            
            var thread = new Thread(() =>
            {
                // OnExplicitShutdown keeps the dispatcher loop alive even while no window is open.
                var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                StartupEventHandler startupHandler = null;
                // Signals the waiting thread once Startup fires, then unsubscribes itself so it
                // runs only once.
                startupHandler = (a, b) =>
                {
                    uiThreadStartedSignal.Set();
                    app.Startup -= startupHandler;
                };
                app.Startup += startupHandler;
                app.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            uiThreadStartedSignal.WaitOne();
        }
    }
}
