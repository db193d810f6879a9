using System;
using System.Threading;
using SymeVo.RalreRex.Helpers;
using SymeVo.RalreRex.Properties;

namespace SymeVo.RalreRex.Timers
{
    internal class UpdateProductsTimer : IDisposable
    {
        private static Timer _updateProductsTimer;
        private static TimeSpan _timeoutUpdateProducts;
        internal static bool UpdateAlreadyStarted;

        public UpdateProductsTimer()
        {
            _timeoutUpdateProducts =
                TimeSpan.FromMinutes((double)Settings.Default.UpdateProductsTimeInMinutes);
            // The first pass runs immediately, then repeats every UpdateProductsTimeInMinutes
            // minutes, with 2 as the default.
            _updateProductsTimer = new Timer(UpdateActiveProducts, null, TimeSpan.FromSeconds(0),
                _timeoutUpdateProducts);
        }

        public void Dispose()
        {
            _updateProductsTimer?.Dispose();
        }

        private void UpdateActiveProducts(object state)
        {
            UpdateActiveProducts();
        }

        /// <summary>
        /// This can also be called directly, outside the timer, so it shares the same flag.
        /// </summary>
        internal static void UpdateActiveProducts()
        {
            // Timer callbacks run on pool threads and can overlap when a pass outlasts the
            // interval. A tick that arrives during a running pass is skipped, not queued.
            if (UpdateAlreadyStarted)
            {
                return;
            }

            UpdateAlreadyStarted = true;
            ProductsHelper.UpdateActiveProducts();

            UpdateAlreadyStarted = false;
        }
    }
}
