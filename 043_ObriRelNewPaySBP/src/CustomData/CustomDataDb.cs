/*
 * Stores one JSON-serialized CustomDataOrder per order in the front's custom data storage, under
 * the key CustomDataKey plus an underscore and the order id. AddOrUpdate and Save write the entry,
 * TryGet and ContainsById read it, and Remove deletes it. Clear and AllcustomDataOrder walk the
 * orders returned by GetOrders(false, true) to delete or collect entries. Every method builds the
 * key the same way, so changing the format in one place would leave existing entries unreachable
 * from the others.
 */
#nullable enable
#pragma warning disable CA1502,CA1505
namespace ObriRel.NewPaySBP.CustomData
{
    using System;
    using System.Collections.Generic;
    using ObriRel.NewPaySBP.DTOs;
    using ObriRel.NewPaySBP.Handlers;
    using ObriRel.NewPaySBP.Properties;
    using Newtonsoft.Json;
    using Resto.Front.Api;

    /// <summary>
    /// Stateless static wrapper; all state lives in the custom data held by
    /// PluginContext.Operations.
    /// </summary>
    internal class CustomDataDb
    {
        /// <summary>
        /// Добавить или обновить кастомные данные в заказе.
        /// </summary>
        /// <param name="customDataOrder">Кастомные данные заказа</param>
        public static void AddOrUpdate(CustomDataOrder? customDataOrder)
        {
            // A null argument is ignored, so callers may pass the result of a failed lookup
            // without checking it.
            if (customDataOrder == null)
            {
                return;
            }

            var customName = NewPaySBPPlugin.CustomDataKey + $"_{customDataOrder.OrderId}";
            var customDataOrderString = PluginContext.Operations.TryGetCustomData(customName);
            customDataOrderString = customDataOrderString ?? string.Empty;

            // The order is fetched only to put its number and id into the log message below.
            var order = PluginContext.Operations.GetOrderById(customDataOrder.OrderId);

            // Any existing entry is removed first, and the new serialized object is then written
            // under the same key, so after this call the key holds this argument.
            if (!string.IsNullOrEmpty(customDataOrderString))
                PluginContext.Operations.TryRemoveCustomData(customName);

            PluginContext.Operations.AddOrUpdateCustomData(customName, JsonConvert.SerializeObject(customDataOrder));
            // Indented JSON is logged only when FullLogging is set; the stored copy uses the
            // compact form.
            if (Settings.Default.FullLogging)
                PluginContext.Log.Info($"Order {order.Number} (id: {order.Id}). customDataOrder has been successfully added. Current customDataOrder:\n{JsonConvert.SerializeObject(customDataOrder, Formatting.Indented)}");
        }

        /// <summary>
        /// Получить информацию о кастомных данных заказа
        /// </summary>
        /// <param name="orderId">Ид заказа</param>
        /// <param name="customDataOrder">Кастомные данные заказа</param>
        /// <returns>True - в случае найденных кастомных данных, иначе False</returns>
        public static bool TryGet(Guid orderId, out CustomDataOrder? customDataOrder)
        {
            var customName = NewPaySBPPlugin.CustomDataKey + $"_{orderId}";
            var customDataString = PluginContext.Operations.TryGetCustomData(customName);
            // An empty or missing entry gives null without calling the deserializer; otherwise the
            // JSON is turned back into a CustomDataOrder.
            customDataOrder = string.IsNullOrEmpty(customDataString) ? null : JsonConvert.DeserializeObject<CustomDataOrder>(customDataString);
            // The result only reports whether an object was obtained, so callers use the out value
            // only when this returns true.
            return customDataOrder != null;
        }

        /// <summary>
        /// Сохранить кастомные данные в заказе.
        /// </summary>
        /// <param name="customDataOrder">Кастомные данные заказа</param>
        public static void Save(CustomDataOrder? customDataOrder)
        {
            // Unlike AddOrUpdate, this writes directly, without removing the old entry first and
            // without logging.
            var customDataName = NewPaySBPPlugin.CustomDataKey + $"_{customDataOrder.OrderId}";
            PluginContext.Operations.AddOrUpdateCustomData(customDataName, JsonConvert.SerializeObject(customDataOrder));
        }

        /// <summary>
        /// Удалить кастомные данные из заказа.
        /// </summary>
        /// <param name="orderId">Ид заказа</param>
        public static void Remove(Guid orderId)
        {
            var customName = NewPaySBPPlugin.CustomDataKey + $"_{orderId}";
            // Removal is attempted even when no entry exists; CustomDataHandler calls ContainsById
            // before calling this.
            PluginContext.Operations.TryRemoveCustomData(customName);

            if (Settings.Default.FullLogging)
                PluginContext.Log.Info($"Order with id {orderId} remove from DB.");
        }

        /// <summary>
        /// Проверить заказ на наличие кастомных данных
        /// </summary>
        /// <param name="orderId">ИД заказа</param>
        /// <returns>True - если найдены кастомные данные в заказе, иначе False</returns>
        public static bool ContainsById(Guid orderId)
        {
            var customName = NewPaySBPPlugin.CustomDataKey + $"_{orderId}";
            var customDataString = PluginContext.Operations.TryGetCustomData(customName);
            // Any non-empty stored string counts as present; its JSON is not parsed here.
            return string.IsNullOrEmpty(customDataString) ? false : true;
        }

        public static void Clear()
        {
            // Only orders returned by this call are touched; entries keyed to other order ids stay
            // in storage.
            var orders = PluginContext.Operations.GetOrders(false, true);
            foreach (var order in orders)
            {
                var customName = NewPaySBPPlugin.CustomDataKey + $"_{order.Id}";
                PluginContext.Operations.TryRemoveCustomData(customName);
            }
        }

        public static List<CustomDataOrder> AllcustomDataOrder()
        {
            var qrInfos = new List<CustomDataOrder>();
            var orders = PluginContext.Operations.GetOrders(false, true);
            foreach (var order in orders)
            {
                var customName = NewPaySBPPlugin.CustomDataKey + $"_{order.Id}";
                var customDataOrderString = PluginContext.Operations.TryGetCustomData(customName);
                // Orders without an entry are skipped, so the list can be shorter than the order
                // list, or empty.
                if (!string.IsNullOrEmpty(customDataOrderString))
                    qrInfos.Add(JsonConvert.DeserializeObject<CustomDataOrder>(customDataOrderString));
            }
            return qrInfos;
        }
    }
}
