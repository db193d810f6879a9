/*
 * Once a minute, cancels through the transport service every cached money hold whose time stamp
 * plus the configured lifetime has passed, working from the shared hold cache of tokens paired
 * with times. SetTimer has to be called to start the ticking.
 */
using ObriRel.Front.IIkoCard5.Properties;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ObriRel.Front.IIkoCard5
{
    public class CancelHoldTransactionsTimer
    {
        public static Timer _aTimer;

        public static void SetTimer()
        {
            // Create a timer with a one minute interval.
            _aTimer = new Timer(60000);
            // Hook up the Elapsed event for the timer. 
            _aTimer.Elapsed += OnTimedEvent;
            // AutoReset makes the handler fire every minute rather than once, and it runs on a
            // thread-pool thread.
            _aTimer.AutoReset = true;
            _aTimer.Enabled = true;
        }

        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            foreach (var token in IIkoCard5Plugin.HoldTransactionsCache.GetAll())
            {
                // For a hold stamped 10:00 with a lifetime of 15, the first tick at or after 10:15
                // tries to cancel it.
                if (token.Value.AddMinutes(Settings.Default.HoldTransactionsLifetime) <= DateTime.Now)
                {
                    try
                    {
                        IIkoCard5Plugin.TransportApiClient.CancelHoldMoney(token.Key);
                    }
                    catch (Exception e1)
                    {
                        //случай, когда попытка отмены холда привела к списанию
                        if (e1.Message.Contains("parent transaction is already binded to order"))
                        {
                            // When the service says the hold is already bound to an order, the
                            // token is dropped so it is not tried again; any other error is only
                            // logged, and the hold is retried on the next tick.
                            IIkoCard5Plugin.HoldTransactionsCache.Remove(token.Key);
                        }
                        else
                        {
                            PluginContext.Log.Warn(string.Format("Cannot cancel token {0}\n {1}", token.Key, e1));
                        }
                    }
                }
            }
        }

    }
}
