/*
 * Keeps plugin state in one local database file as string collections: serialized orders, orders
 * waiting for an update, failed phone numbers and closed order ids. The constructor opens the file
 * and fills the static collection fields, so every static method works on whatever the most recent
 * instance opened. Before construction, the null-conditional calls make these methods do nothing
 * or report false or empty. Entries are found by substring search over stored strings, and
 * add-or-update first removes any match and then stores the new value, so one entry per id is
 * kept.
 */
using Get.Common.Cache;
using SymeVo.Sydafen.Models.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.DB
{
    public class SydafenDbOrders : IDisposable
    {
        /// <summary>
        /// Resolved when the type is first touched, so the plugin context must already be available
        /// then.
        /// </summary>
        private static string _fullPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Sydafen.db");
        private static string _ordersCollName = "SydafenOrders";
        private static string _waitingUpdateCollName = "WaitingUpdate";
        private static string _failedGuestName = "FailedOrder";
        private static string _closedOrdersName = "ClosedOrders";

        /// <summary>
        /// Shared by all instances; a second construction replaces these and Dispose on any
        /// instance closes the shared database.
        /// </summary>
        private static DataBase _db = null;
        private static LiteDatabaseCollection<string> _fxOrders = null;
        private static LiteDatabaseCollection<string> _waitingUpdate = null;
        private static LiteDatabaseCollection<string> _failedGuest = null;
        private static LiteDatabaseCollection<string> _closedOrders = null;

        /// <summary>
        /// Must run before the static methods have any effect; it opens the file at the path above
        /// and gets each named collection.
        /// </summary>
        public SydafenDbOrders()
        {
            _db = new DataBase(_fullPath);
            _fxOrders = _db.CreateNewCollection<string>(_ordersCollName);
            _waitingUpdate = _db.CreateNewCollection<string>(_waitingUpdateCollName);
            _failedGuest = _db.CreateNewCollection<string>(_failedGuestName);
            _closedOrders = _db.CreateNewCollection<string>(_closedOrdersName);
        }

        public static void AddOrUpdateClosedOrder(Guid id)
        {
            // A null collection gives a null key, and a search with no match gives an empty key;
            // both skip the removal below.
            var key = _closedOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(id.ToString())).Key;
            if (key != default && key != Guid.Empty)
            {
                _closedOrders?.Remove((Guid)key);
            }
            _closedOrders?.AddOrUpdate(id.ToString());
        }

        public static bool ContainsClosedOrder(Guid id)
        {
            if (_closedOrders?.GetAllEntities() is null)
            {
                return false;
            }

            // Matches by substring, so any stored id text that contains this id's string form
            // counts as a hit.
            return _closedOrders?.GetAllEntities()?.FirstOrDefault(i => !string.IsNullOrEmpty(i) && i.Contains(id.ToString())) != null;
        }

        /// <summary>
        /// Добавление неудачных телефонов. Служит для запрета 
        /// повторной отправки заказа.
        /// </summary>
        /// <param name="phone">номер телефона</param>
        public static void AddOrUpdateFailedPhone(string phone)
        {
            //Удаление заказа, если ааказр с таким Id существует
            var key = _failedGuest?.GetAll()?.FirstOrDefault(i => i.Value == phone).Key;
            if (key != default && key != Guid.Empty)
            {
                _failedGuest?.Remove((Guid)key);
            }
            _failedGuest?.AddOrUpdate(phone);
        }

        /// <summary>
        /// Проверяет список неудачных телефонов.
        /// </summary>
        /// <param name="phone">Номер телефона.</param>
        /// <returns>True если номер существует, иначе false.</returns>
        public static bool ContainsFailedPhone(string phone)
        {
            // Without a match the default pair has an empty key, so the result is false; a found
            // phone gives its non-empty key and true.
            Guid? key = _failedGuest.GetAll()?.FirstOrDefault(id => id.Value == phone).Key;
            return key != Guid.Empty;
        }

        /// <summary>
        /// Удаление неудачныфх телефонов.
        /// </summary>
        /// <param name="phone"></param>
        public static void RemoveFailedPhone(string phone)
        {
            //Удаление заказа, если ааказр с таким Id существует
            var key = _failedGuest?.GetAll()?.FirstOrDefault(i => i.Value == phone).Key;
            if (key != default && key != Guid.Empty)
            {
                _failedGuest?.Remove((Guid)key);
            }
        }

        /// <summary>
        /// Добавление или обновление <see cref="SydafenOrder"/> в базе данных.
        /// </summary>
        /// <param name="fxOrder"></param>
        public static void AddOrUpdate(SydafenOrder fxOrder)
        {
            //Удаление заказа, если ааказр с таким Id существует
            var key = _fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(fxOrder.Id.ToString())).Key;
            if (key != default && key != Guid.Empty)
            {
                _fxOrders?.Remove((Guid)key);
            }
            // The whole order is stored as JSON text, which is why lookups search for the id
            // inside the text.
            _fxOrders?.AddOrUpdate(JsonConvert.SerializeObject(fxOrder));
        }

        /// <summary>
        /// Удаляет заказ из списка
        /// </summary>
        /// <param name="fxOrder">Заказ</param>
        public static void Remove(SydafenOrder fxOrder)
        {
            //Удаление заказа, если ааказр с таким Id существует
            var key = _fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(fxOrder.Id.ToString())).Key;
            if (key != default && key != Guid.Empty)
            {
                _fxOrders?.Remove((Guid)key);
            }
        }

        public static void RemoveById(Guid id)
        {
            var key = _fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(id.ToString())).Key;
            if (key != default && key != Guid.Empty)
            {
                _fxOrders?.Remove((Guid)key);
            }
        }

        public static SydafenOrder Get(SydafenOrder fxOrder)
        {
            if (_fxOrders?.GetAllEntities() != null)
            {
                // If nothing matches, null is returned.
                var json = _fxOrders?.
                    GetAllEntities().FirstOrDefault(i => !string.IsNullOrEmpty(i) && i.Contains(fxOrder.Id));
                return json is null ? null : JsonConvert.DeserializeObject<SydafenOrder>(json);
            }
            return null;
        }

        public static List<SydafenOrder> GetAll()
        {
            var lstFxOrders = new List<SydafenOrder>();

            // Returns a new empty list when the collection is missing or empty; otherwise each
            // stored JSON string becomes one order.
            if (_fxOrders?.GetAllEntities() == null || _fxOrders?.GetAllEntities()?.Count == 0)
            {
                return lstFxOrders;
            }

            var allEntity = new List<string>(_fxOrders.GetAllEntities());
            allEntity.ForEach(i => {
                lstFxOrders.Add(JsonConvert.DeserializeObject<SydafenOrder>(i));
            });

            return lstFxOrders;
        }

        /// <summary>
        /// Проверка на наличие заказа в списке. Если заказ уже есть - возвращает true.
        /// </summary>
        /// <param name="fxOrder">Заказ</param>
        /// <returns>True если заказ в базе данных, false если такого заказа нет.</returns>
        public static bool Contains(SydafenOrder fxOrder)
        {
            //Если нет заказов - сразу false
            if (_fxOrders?.GetAllEntities() is null)
            {
                return false;
            }

            // Unlike the Guid overload, entries are not checked for null or empty before Contains
            // is called on them.
            return _fxOrders?.GetAllEntities()?.FirstOrDefault(i => i.Contains(fxOrder.Id)) != null;
        }

        public static bool Contains(Guid id)
        {
            if (_fxOrders?.GetAllEntities() is null)
            {
                return false;
            }

            if (_fxOrders?.GetAllEntities()?.Count == 0)
            {
                return false;
            }

            return _fxOrders?.GetAllEntities()?.FirstOrDefault(i => i.Contains(id.ToString())) != null;
        }

        /// <summary>
        /// Удаляет старые заказы, которые есть в базе данных и закрыты в iiko.
        /// </summary>
        public static void RemoveOldOrders()
        {
            // Orders the front returns that are known locally and no longer New or Bill are
            // dropped from the order collection.
            var deliveryOrdersList = PluginContext.Operations.GetOrders(false, false);

            if (deliveryOrdersList is null)
            {
                return;
            }

            deliveryOrdersList.Where(order =>
            Contains(order.Id) &&
            order.Status != OrderStatus.New &&
            order.Status != OrderStatus.Bill).ForEach(order => {
                RemoveById(order.Id);
            });
        }

        public static void AddOrUpdateWaitingUpdateOrder(SydafenOrder fxOrder)
        {
            // Matches by Id when it is set and found in the entry; otherwise falls back to the
            // server id text. Example: Id empty and IdServer 42 matches an entry containing "42".
            var key = _waitingUpdate?.GetAll()?.FirstOrDefault(i => {
                if (!string.IsNullOrEmpty(i.Value))
                {
                    if (string.IsNullOrEmpty(fxOrder?.Id) || !i.Value.Contains(fxOrder.Id))
                    {
                        return !string.IsNullOrEmpty(fxOrder?.IdServer?.ToString()) ? i.Value.Contains(fxOrder?.IdServer?.ToString()) : false;
                    }
                    return true;
                }
                return false;
            }).Key;
            if (key != default && key != Guid.Empty)
            {
                _waitingUpdate?.Remove((Guid)key);
            }
            _waitingUpdate?.AddOrUpdate(JsonConvert.SerializeObject(fxOrder));
        }

        public static void RemoveWaitingUpdateOrder(SydafenOrder fxOrder)
        {
            var key = _waitingUpdate?.GetAll()?.FirstOrDefault(i => {
                // An entry matches directly when it has a key, a value and contains the order's
                // Id; any other entry is tested against the server id instead.
                if (i.Key == Guid.Empty || string.IsNullOrEmpty(i.Value) || fxOrder?.Id == null || !i.Value.Contains(fxOrder?.Id))
                {
                    return fxOrder?.IdServer?.ToString() != null && i.Value.Contains(fxOrder?.IdServer?.ToString());
                }
                return true;
            }).Key;
            if (key != default && key != Guid.Empty)
            {
                _waitingUpdate?.Remove((Guid)key);
            }
        }

        public static List<SydafenOrder> GetWaitingUpdateOrders()
        {
            var lstFxOrders = new List<SydafenOrder>();

            // Same empty-collection rule and JSON-to-order conversion as GetAll, applied to the
            // waiting-update collection.
            if (_waitingUpdate?.GetAllEntities() == null || _waitingUpdate?.GetAllEntities()?.Count == 0)
            {
                return lstFxOrders;
            }

            var allEntity = new List<string>(_waitingUpdate.GetAllEntities());
            allEntity.ForEach(i => {
                lstFxOrders.Add(JsonConvert.DeserializeObject<SydafenOrder>(i));
            });

            return lstFxOrders;
        }

        /// <summary>
        /// Closes the shared database, but the static collection fields stay assigned after this
        /// call.
        /// </summary>
        public void Dispose()
        {
            _db?.Dispose();
        }
    }
}
