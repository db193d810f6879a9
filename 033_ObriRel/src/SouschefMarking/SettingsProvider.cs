/*
 * Reads the plugin settings on every property access, validates or splits them, and logs the
 * chosen value each time. Nothing is cached, so a changed setting is picked up on the next read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Kitchen;
using ObriRel.SouchiefMarking.Properties;

namespace ObriRel.SouschefMarking
{
    internal sealed class SettingsProvider : ISettingsProvider
    {
        private readonly ILogSousChefMarkingPlugin _logger;

        public SettingsProvider(ILogSousChefMarkingPlugin logger)
        {
            _logger = logger;
        }

        public KitchenOrderItemProcessingStatus KitchenOrderItemProcessingStatus
        {
            get
            {
                var settingStatusNumber = Settings.Default.KitchenOrderItemProcessingStatus;
                // A number that matches no enum member, such as an out-of-range integer, raises
                // ArgumentOutOfRangeException instead of yielding an undefined status.
                if (!Enum.IsDefined(typeof(KitchenOrderItemProcessingStatus), settingStatusNumber))
                {
                    throw new ArgumentOutOfRangeException(settingStatusNumber.ToString(), settingStatusNumber,
                        "KitchenOrderItemProcessingStatus value is invalid");
                }

                // After the IsDefined check the cast lands on a named member, so GetName below
                // returns a name.
                var settingStatus = (KitchenOrderItemProcessingStatus) settingStatusNumber;
                _logger.Info("Selected kitchen order processing status is " +
                             Enum.GetName(typeof(KitchenOrderItemProcessingStatus), settingStatus));

                return settingStatus;
            }
        }

        public List<string> ProcessedOrderOriginNames
        {
            get
            {
                var processedOrderOriginNamesString = Settings.Default.ProcessedOrderOriginNames;

                // Null or empty settings yield an empty list, which the log message describes as
                // processing every origin.
                if (string.IsNullOrEmpty(processedOrderOriginNamesString))
                {
                    _logger.Info("No processed order origin names found, all processing order origins will be processed");
                    return Enumerable.Empty<string>().ToList();
                }

                // Only the whole string is trimmed before it is split on commas; for example,
                // "Delivery,Bar" gives two names.
                var processedOrderOriginNames = processedOrderOriginNamesString.Trim().Split(',').ToList();
                _logger.Info("Selected processed order origin names is " + string.Join(", ", processedOrderOriginNames));

                return processedOrderOriginNames;
            }
        }
    }
}
