using System;
using System.Collections.Generic;
using System.Linq;
using Get.Common.Cache;
using SymeVo.Taldero.Models.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Taldero.Models.DB
{
    /// <summary>
    /// Инфо о заказах фудж в нашей бд
    /// </summary>
    public class FxDbOrders : IDisposable
    {
        /// <summary>
        /// Shared by every instance; each new FxDbOrders reopens the file and replaces this handle
        /// and all four collections, and disposing any instance disposes the shared handle.
        /// </summary>
        private static DataBase _db;
        
        /// <summary>
        /// Evaluated when the type is first used, so PluginContext must already be set up by then.
        /// </summary>
        private static string _fullPath = System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Taldero.db");

        private static string _ordersCollName = "TalderoOrders";
        
        private static LiteDatabaseCollection<string> _fxOrders;

        private static string _waitingUpdateCollName = "WaitingUpdate";
        
        private static LiteDatabaseCollection<string> _waitingUpdate;

        private static string _failedGuestName = "FailedOrder";
        
        private static LiteDatabaseCollection<string> _failedGuest;
        
        private static string  _closedOrdersName = "ClosedOrders";

        private static LiteDatabaseCollection<string> _closedOrders;

        /// <summary>
        /// Until one instance is built, the collections are null and the static helpers quietly do
        /// nothing or return empty results; ContainsFailedPhone is the exception and dereferences
        /// _failedGuest directly.
        /// </summary>
        public FxDbOrders()
        {
            _db = new DataBase(_fullPath);
            _fxOrders = _db.CreateNewCollection<string>(_ordersCollName);
            _waitingUpdate = _db.CreateNewCollection<string>(_waitingUpdateCollName);
            _failedGuest = _db.CreateNewCollection<string>(_failedGuestName);
            _closedOrders = _db.CreateNewCollection<string>(_closedOrdersName);
        }

        
        // -- Сохранение/ удаление/ проверка в бд инфо о закрытых закз --
        
        /// <summary>
        /// Сохранить инфо о закрытом заказе
        /// </summary>
        /// <param name="id">Guid заказа</param>
        public static void AddOrUpdateClosedOrder(Guid id)
        {
            // Matching is a substring test on the stored text, so the old entry is removed first
            // and re-added, leaving one record per id rather than a duplicate.
            if (_closedOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(id.ToString())).Key is Guid dbGuid && dbGuid != Guid.Empty)
                _closedOrders?.Remove(dbGuid);

            _closedOrders?.AddOrUpdate(id.ToString());
        }
        
        /// <summary>
        /// Проверить, есть ли в бд закрытый заказ по id
        /// </summary>
        /// <param name="id">Guid заказ</param>
        /// <returns></returns>
        public static bool ContainsClosedOrder(Guid id)
        {
            return  _closedOrders?.GetAllEntities() != null && _closedOrders.GetAllEntities()?.FirstOrDefault(i => !string.IsNullOrEmpty(i) && i.Contains(id.ToString())) != null;
        }
        
        
        // -- Сохранение/ удаление/ проверка в бд неудавшихся номеров телефонов --
        
        /// <summary>
        /// Сохранить фэйлед номер телефона
        /// </summary>
        /// <param name="phone">Телефон</param>
        public static void AddOrUpdateFailedPhone(string phone)
        {
            // Phones are compared by exact string equality, so "+7..." and "8..." forms of one
            // number are kept as separate entries.
            if (_failedGuest?.GetAll()?.FirstOrDefault(i => i.Value == phone).Key is Guid dbGuid && dbGuid != Guid.Empty)
                _failedGuest?.Remove(dbGuid);

            _failedGuest?.AddOrUpdate(phone);
        }
        
        /// <summary>
        /// Ищем совпадения в бд номера телефона
        /// </summary>
        /// <param name="phone">Телефон</param>
        /// <returns></returns>
        public static bool ContainsFailedPhone(string phone)
        {
            // A missing phone yields the default pair whose Key is Guid.Empty, which is why Empty
            // means "not found" here.
            return _failedGuest.GetAll()?.FirstOrDefault(id => id.Value == phone).Key != Guid.Empty;
        }
        
        /// <summary>
        /// Удаляем фейлед номер телефона из бд
        /// </summary>
        /// <param name="phone">Телефон</param>
        public static void RemoveFailedPhone(string phone)
        {
            if (_failedGuest?.GetAll()?.FirstOrDefault(i => i.Value == phone).Key is Guid dbGuid && dbGuid != Guid.Empty)
                _failedGuest?.Remove(dbGuid);
        }
        
        
        // -- Сохранение/ удаление/ проверка/ получение в бд инфо о заказе фудж --
        
        /// <summary>
        /// Сохранить в бд инфо о заказе
        /// </summary>
        /// <param name="fxOrder">Заказ фудж в жсон</param>
        public static void AddOrUpdate(FxOrder fxOrder)
        {
            // Orders are stored as whole JSON documents and found by searching for the id text
            // inside them, so any other order whose JSON mentions this id can match first.
            if (_fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(fxOrder.Id.ToString())).Key is Guid dbGuid && dbGuid != Guid.Empty)
                _fxOrders?.Remove(dbGuid);

            // Saving again after removal stores the current state under a new key; the search on
            // the next line reads the value back but discards it.
            _fxOrders?.AddOrUpdate(JsonConvert.SerializeObject(fxOrder));
            _ = _fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(fxOrder.Id.ToString())).Value;
        }
        
        /// <summary>
        /// Удалить заказа в бд
        /// </summary>
        /// <param name="fxOrder">Заказ фудж в жсон</param>
        public static void Remove(FxOrder fxOrder)
        {
            if (_fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(fxOrder.Id.ToString())).Key is Guid dbGuid && dbGuid != Guid.Empty)
                _fxOrders?.Remove(dbGuid);
        }
        
        /// <summary>
        /// Удалить заказа в бд по id
        /// </summary>
        /// <param name="id">GUID заказа</param>
        public static void RemoveById(Guid id)
        {
            if (_fxOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(id.ToString())).Key is Guid dbGuid && dbGuid != Guid.Empty)
                _fxOrders?.Remove(dbGuid);
        }
        
        /// <summary>
        /// Вернуть заказ из бд
        /// </summary>
        /// <param name="fxOrder">Заказ фудж в жсон</param>
        /// <returns></returns>
        public static FxOrder Get(FxOrder fxOrder)
        {
            // Returns null when the collection is missing; when no stored JSON contains the id,
            // FirstOrDefault yields null and the result is null as well.
            var json = _fxOrders?.GetAllEntities()?.FirstOrDefault(i => !string.IsNullOrEmpty(i) && i.Contains(fxOrder.Id));
            return json != null ? JsonConvert.DeserializeObject<FxOrder>(json) : null;
        }
        
        /// <summary>
        /// Вернуть все заказы из бд
        /// </summary>
        /// <returns></returns>
        public static List<FxOrder> GetAll()
        {
            // An empty collection gives an empty list, not null, so callers can iterate without
            // checking.
            if (_fxOrders?.GetAllEntities() == null || _fxOrders?.GetAllEntities().Count == 0)
                return new List<FxOrder>();
            
            var jsonOrders = new List<string>(_fxOrders.GetAllEntities());
            var fxOrders = new List<FxOrder>();
            
            // A stored string that deserializes to null (for example the text "null") adds a null
            // element to the result.
            jsonOrders.ForEach(i => fxOrders.Add(JsonConvert.DeserializeObject<FxOrder>(i)));
            
            return fxOrders;
        }
        
        /// <summary>
        /// Проверка наличия заказа в бд
        /// </summary>
        /// <param name="fxOrder">Заказ фудж в жсон</param>
        /// <returns></returns>
        public static bool Contains(FxOrder fxOrder)
        {
            // Unlike Contains(Guid), this does not skip null entries, so a null stored value would
            // throw here.
            return _fxOrders?.GetAllEntities() != null && _fxOrders.GetAllEntities().FirstOrDefault(i => i.Contains(fxOrder.Id)) != null;
        }
        
        /// <summary>
        /// Проверка наличия заказа в бд по id
        /// </summary>
        /// <param name="id">Guid заказа</param>
        /// <returns></returns>
        public static bool Contains(Guid id) {
            return _fxOrders?.GetAllEntities() != null && _fxOrders?.GetAllEntities().Count != 0 && _fxOrders?.GetAllEntities()?.FirstOrDefault(i => i.Contains(id.ToString())) != null;
        }

        /// <summary>
        /// Удалить устаревшие и удалённые заказы из бд
        /// </summary>
        public static void RemoveOldOrders()
        {
            // Only orders still in New or Bill status keep their saved copy; every other status of
            // an order that is in the store causes it to be removed.
            var orders = PluginContext.Operations.GetOrders(false);
            
            orders?.Where(order => Contains(order.Id) && order.Status != OrderStatus.New && order.Status != OrderStatus.Bill).ForEach(order => RemoveById(order.Id));
        }

        
        // -- Сохранение/ удаление/ получение из бд заказов, которые требуется обновить в системе фудж --

        /// <summary>
        /// Добавить в бд, что заказа требуется обновить
        /// </summary>
        /// <param name="fxOrder">Заказ фудж в жсон</param>
        public static void AddOrUpdateWaitingUpdateOrder(FxOrder fxOrder)
        {
            // A queued order matches either by its own Id or by its IdServer, so an entry queued
            // before the server id was known is still replaced once it arrives.
            if (_waitingUpdate?.GetAll()?.FirstOrDefault(i => !string.IsNullOrEmpty(i.Value) && (!string.IsNullOrEmpty(fxOrder?.Id) && i.Value.Contains(fxOrder.Id) || !string.IsNullOrEmpty(fxOrder?.IdServer?.ToString()) && i.Value.Contains(fxOrder?.IdServer?.ToString())))
                    .Key is Guid dbGuid && dbGuid != Guid.Empty)
                _waitingUpdate?.Remove(dbGuid);

            _waitingUpdate?.AddOrUpdate(JsonConvert.SerializeObject(fxOrder));
        }
        
        /// <summary>
        /// Удалить из бд заказ, который требует обновления
        /// </summary>
        /// <param name="fxOrder">Заказ фудж</param>
        public static void RemoveWaitingUpdateOrder(FxOrder fxOrder)
        {
            // The IdServer branch does not check i.Value for null, unlike the Id branch before it.
            if (_waitingUpdate?.GetAll()?.FirstOrDefault(i => ((i.Key != Guid.Empty && !string.IsNullOrEmpty(i.Value) && fxOrder?.Id != null && i.Value.Contains(fxOrder.Id))) || (fxOrder?.IdServer != null && i.Value.Contains(fxOrder?.IdServer.ToString())) )  .Key is Guid dbGuid && dbGuid != Guid.Empty)
                _waitingUpdate?.Remove(dbGuid);
        }

        /// <summary>
        /// Получить все заказы, которые требуют обновления из бд
        /// </summary>
        /// <returns></returns>
        public static List<FxOrder> GetWaitingUpdateOrders()
        {
            if (_waitingUpdate?.GetAllEntities() == null || _waitingUpdate?.GetAllEntities().Count == 0)
                return new List<FxOrder>();
            
            var jsonOrders = new List<string>(_waitingUpdate.GetAllEntities());
            var fxOrders = new List<FxOrder>();
            
            jsonOrders.ForEach(i => fxOrders.Add(JsonConvert.DeserializeObject<FxOrder>(i)));
            
            return fxOrders;
        }

        /// <summary>
        /// Closes the file shared by all static members; later static calls keep using the disposed
        /// handle until a new instance is built.
        /// </summary>
        public void Dispose() {
            _db?.Dispose();
        }
    }
}
