/*
 * Extension that minimizes a window while an action runs and logs any exception the action throws.
 */
using System;
using System.Windows;

namespace Get.Plugins.StoreCheck.WPF
{
    public static class WpfStateHelper
    {
        public static void WindowStateHandler(this Window window, Action action)
        {
            try
            {
                window.WindowState = WindowState.Minimized;

                action();
            }
            catch (Exception ex)
            {
                Resto.Front.Api.PluginContext.Log.Error("Got exception in WindowStateHandler", ex);
            }
            finally
            {
                // Runs even after a failure, and sets Normal rather than the window's earlier
                // state.
                window.WindowState = WindowState.Normal;
            }
        }
    }
}
