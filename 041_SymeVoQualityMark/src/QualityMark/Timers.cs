/*
 * Runs the plugin's background work on three System.Timers timers started in the constructor. A
 * one-minute timer resends operations held in NotSentEntitiesCache, and a second timer, at the
 * configured interval, refreshes CardsCache. A heartbeat timer posts alive requests, loads cards
 * once on first start, and switches the plugin into offline mode when a heartbeat fails. Offline
 * mode is set here and cleared by QMApiClient after a successful request; while it is on, the
 * resend and card timers skip their server calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Resto.Front.Api;
using SymeVo.QualityMark.QualityMark.Models;
using SymeVo.QualityMark.Properties;

namespace SymeVo.QualityMark.QualityMark
{
    public class Timers : IDisposable
    {
        public Timers()
        {
            _resentTimer = new System.Timers.Timer(60000);
            _resentTimer.Elapsed += (sender, e) => OnTimedEvent();
            _resentTimer.AutoReset = true;
            _resentTimer.Start();

            _cardsInfoTimer = new System.Timers.Timer(Settings.Default.GetCardsTimerTimeOut.TotalMilliseconds);
            _cardsInfoTimer.Elapsed += (sender, e) => GetCards(); 
            _cardsInfoTimer.AutoReset = true;
            _cardsInfoTimer.Start();

            SetTimer();
        }

               

        /// <summary>
        /// The first call creates a 15-second heartbeat timer; later calls from OnSendTimedEvent
        /// stop it and apply the configured minutes. With 5 minutes, the first beat fires after 15
        /// s and sees that 15000 differs from 300000. It then resets the interval, so later beats
        /// come every 5 minutes.
        /// </summary>
        private void SetTimer()
        {
            if (_sendAliveTimer == null || !_sendAliveTimer.Enabled)
            {
                _sendAliveTimer = new System.Timers.Timer(15000);
                _sendAliveTimer.Elapsed += (sender, e) => OnSendTimedEvent();
                _sendAliveTimer.AutoReset = true;
            }
            else
            {
                _sendAliveTimer.Stop();
                _sendAliveTimer.Interval = Settings.Default.SendAliveTimeoutPerMinutes * 60 * 1000;
            }
            _sendAliveTimer.Start();
        }

        void OnSendTimedEvent()
        {
            // Re-applies the configured interval whenever it no longer matches the setting, so a
            // changed setting takes effect on the next beat.
            if (_sendAliveTimer.Interval != Settings.Default.SendAliveTimeoutPerMinutes * 60 * 1000)
            {
                SetTimer();
            }
            try
            {
                QMApiClient.SendAlive();
                QualityMarkPlugin.CheckToSetOnlineMode();
                // Cards are loaded once, after the first successful heartbeat. If loading fails,
                // the flag stays set and the next beat retries.
                if (QualityMarkPlugin.IsFirstStart)
                {
                    var resultCardsRequest = QMApiClient.GetCards();
                    if(resultCardsRequest != null && resultCardsRequest.Count > 0)
                    {
                        PluginContext.Log.Info($"The cards have been successfully uploaded to the database. Quantity: {resultCardsRequest.Count}");
                    }
                    else
                    {
                        PluginContext.Log.Warn($"\r\nNo cards were received to load into the database.");
                    }                    
                    QualityMarkPlugin.IsFirstStart = false;
                }
            }
            catch (Exception)
            {
                // The flag check means the offline warning and the on-screen error appear only on
                // the switch to offline, not on every failed beat.
                if (!QualityMarkPlugin.IsOffline)
                {                    
                    PluginContext.Log.Warn("=== Offline mode enabled ===");
                    QualityMarkPlugin.IsOffline = true;
                    PluginContext.Operations.AddErrorMessage("QualityMark: Перешел в Offline-режим, данные по транзакциям будут доступны после восстановления связи с сервером.", "Quality Mark");
                }
            }
        }

        void OnTimedEvent()
        {
            try
            {
                // While offline nothing is resent. Operations stay cached until a successful
                // request clears the flag.
                if (QualityMarkPlugin.IsOffline)
                {
                    if (QualityMarkPlugin.NotSentEntitiesCache.Count > 0)
                    {
                        PluginContext.Log.Info($"Not sended operations list count: {QualityMarkPlugin.NotSentEntitiesCache.Count}. Will be sent when the plugin goes to online mode");
                    }
                    return;
                }
                if (QualityMarkPlugin.NotSentEntitiesCache.Count == 0)
                {
                    return;
                }
                PluginContext.Log.Info($"Not sended operations list count: {QualityMarkPlugin.NotSentEntitiesCache.Count}");
                foreach (var operation in QualityMarkPlugin.NotSentEntitiesCache.GetAll())
                {
                    try
                    {
                        // The order lookup only chooses which log line to write. The send itself
                        // uses the cached operation.
                        var order = PluginContext.Operations.TryGetOrderById(operation.Key);
                        if(order == null)
                        {
                            PluginContext.Log.Info($"Try resend operation by order whith id {operation.Key}");
                        }
                        else
                        {
                            PluginContext.Log.Info($"Try resend operation by order #{order.Number}");
                        }
                        QMApiClient.SendOperation(operation.Value);
                        // Removed only when SendOperation returns without throwing. A thrown error
                        // leaves the operation cached for the next minute's pass.
                        QualityMarkPlugin.NotSentEntitiesCache.Remove(operation.Key);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Warn($"{e}");
                    }
                }
                PluginContext.Operations.AddNotificationMessage("QualityMark: Все транзакции выгружены.", "Quality Mark");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Refreshes CardsCache from the server unless the plugin is offline. Entries are added or
        /// replaced by card id and never removed here.
        /// </summary>
        void GetCards()
        {
            try
            {
                if (QualityMarkPlugin.IsOffline)
                {
                    PluginContext.Log.Warn($"Offline mode is enabled. Cards in the database: {QualityMarkPlugin.CardsCache.GetAll().Count}. A request for cards will not be sent.");
                    return;
                }
                var response = QMApiClient.GetCards();
                if (response != null)
                {
                    response.ForEach(c => QualityMarkPlugin.CardsCache.AddOrUpdate(c.CardId, c));
                    PluginContext.Log.Warn($"The cards have been successfully written to the database. Cards in the database: {QualityMarkPlugin.CardsCache.GetAll().Count}.");
                }
                else
                {
                    PluginContext.Log.Warn($"Failed to receive data from the server. Total guests in the database now: {QualityMarkPlugin.CardsCache.GetAll().Count}.");
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error when trying to write cards to the database.\n{e}");
            }
        }

        /// <summary>
        /// Fixed one-minute timer that drives resending.
        /// </summary>
        private System.Timers.Timer _resentTimer;
        private System.Timers.Timer _sendAliveTimer;
        private System.Timers.Timer _cardsInfoTimer;

        public void Dispose()
        {
            _resentTimer?.Dispose();
            _sendAliveTimer?.Dispose();
            _cardsInfoTimer?.Dispose();
        }
    }
}
