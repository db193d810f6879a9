using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Get.Common.Cache;
using SymeVo.Sydafen.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.DB;

/// <summary>
/// All state is static, so every instance shares one database and its collections. Disposing any
/// instance closes it for all of them.
/// </summary>
public class SydafenDbOrders : IDisposable
{
    #region Constructor

    /// <summary>
    /// Each new instance opens the database again and replaces the shared static collections.
    /// </summary>
    public SydafenDbOrders()
    {
        _db = new DataBase(_fullPath);
        _sydafenOrders = _db.CreateNewCollection<string>(_ordersCollName);
        _waitingUpdate = _db.CreateNewCollection<string>(_waitingUpdateCollName);
        _closedOrders = _db.CreateNewCollection<string>(_closedOrdersName);
    }

    #endregion

    #region Private fields

    // Путь в БД
    private static readonly string _fullPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Sydafen.db");

    // Наименование коллекции заказов
    private static readonly string _ordersCollName = "SydafenOrders";

    // Наименование коллекции заказов на отправку обновлений классу менеждер
    private static readonly string _waitingUpdateCollName = "WaitingUpdate";

    // Наименование коллекции закрытых заказов
    private static readonly string _closedOrdersName = "ClosedOrders";

    private static DataBase _db;

    // Коллекция заказов Sydafen
    private static LiteDatabaseCollection<string> _sydafenOrders;

    // Коллекция добавления и обновлений заказов, необходимых для отправки в Sydafen
    private static LiteDatabaseCollection<string> _waitingUpdate;
        
    // Коллекция сохраненных заказов
    private static LiteDatabaseCollection<string> _closedOrders;
    #endregion

    #region Public methods

    // Добавление/обновление заказа в БД (сохранение)
    public static void AddOrUpdateClosedOrder(Guid id)
    {
        // Lookup is by substring: the first stored value containing the id text is taken, and its
        // old record is removed before the id is stored again, so one id keeps one record.
        Guid? valueById = _closedOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(id.ToString())).Key;

        // The key is skipped if it is Guid.Empty, so a match whose key is the empty Guid is never
        // removed.
        if (valueById is not null)
            if (!valueById.Equals(Guid.Empty))
                _closedOrders?.Remove(valueById!.Value);

        _closedOrders?.AddOrUpdate(id.ToString());
    }

    // Проверка, что закрытый заказ уже сохранен в БД
    public static bool ContainsClosedOrder(Guid id)
    {
        if (_closedOrders?.GetAllEntities() is not null)
        {
            string value = _closedOrders.GetAllEntities()
                .FirstOrDefault(i => !string .IsNullOrEmpty(i) && i.Contains(id.ToString()));

            return value is not null;
        }
        return false;
    }
        
    
    // Добавление/обновление заказа в БД (сохранение)
    public static void AddOrUpdate(SydafenOrder sydafenOrder)
    {
        // Stored orders are JSON strings matched by searching for the order id inside the text,
        // not by a key field.
        Guid? valueById = _sydafenOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(sydafenOrder.Id.ToString()))
            .Key;

        if (valueById is not null)
            if (!valueById.Equals(Guid.Empty))
                _sydafenOrders?.Remove(valueById!.Value);


        // The whole order is stored as serialized JSON, so every change rewrites the full record.
        _sydafenOrders?.AddOrUpdate(JsonConvert.SerializeObject(sydafenOrder));
    }

    // Удаление заказа в БД
    public static void Remove(SydafenOrder sydafenOrder)
    {
        Guid? valueById = _sydafenOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(sydafenOrder.Id.ToString()))
            .Key;

        if (valueById is not null)
            if (!valueById.Equals(Guid.Empty))
                _sydafenOrders?.Remove(valueById!.Value);
    }

    // Удаление заказа в БД по Guid
    public static void RemoveById(Guid id)
    {
        Guid? identificator = _sydafenOrders?.GetAll()?.FirstOrDefault(i => i.Value != null && i.Value.Contains(id.ToString())).Key;

        if (identificator is not null)
            if (!identificator.Equals(Guid.Empty))
                _sydafenOrders?.Remove(identificator!.Value);
    }
        
    /// <summary>
    /// Получение списка заказов, которые не закрылись корректно (инициализация при старте плагина)
    /// </summary>
    public static List<SydafenOrder> GetAllSydafenOrders()
    {
        // Returns an empty list when the collection is missing or holds no records.
        if (_sydafenOrders?.GetAllEntities() is null || _sydafenOrders?.GetAllEntities().Count == 0)
            return new List<SydafenOrder>();

        List<string> orders = new(_sydafenOrders.GetAllEntities());
        List<SydafenOrder> sydafenOrders = new();

        orders.ForEach(
            i =>
            {
                // Each stored string is deserialized on its own, so one malformed record makes the
                // whole call throw.
                sydafenOrders.Add(JsonConvert.DeserializeObject<SydafenOrder>(i));
            });

        return sydafenOrders;
    }

    /// <summary>
    /// Проверка: Заказ в БД или нет
    /// </summary>
    public static bool Contains(SydafenOrder sydafenOrder)
    {
        return _sydafenOrders?.GetAllEntities() != null &&
               _sydafenOrders?.GetAllEntities().FirstOrDefault(i => i.Contains(sydafenOrder.Id)) != null;
    }

    public static bool Contains(Guid id)
    {
        if (_sydafenOrders?.GetAllEntities() is not null)
            if (_sydafenOrders?.GetAllEntities().Count != 0)
                return _sydafenOrders?.GetAllEntities().FirstOrDefault(i => i.Contains(id.ToString())) != null;

        return false;
    }

    /// <summary>
    /// Удаление заказа из базы по условию: ID в БД - идентификатор Resto - статус = не открыт
    /// </summary>
    public static void RemoveOldOrders()
    {
        // Stored records are removed for front orders that are no longer in the New or Bill
        // status. Orders that the front does not return are left in place.
        IReadOnlyList<IOrder> openOrders = PluginContext.Operations.GetOrders();

        openOrders?.Where(
                order => Contains(order.Id) && order.Status != OrderStatus.New && order.Status != OrderStatus.Bill)
            .ForEach(order => RemoveById(order.Id));
    }

    // Добавление/обновление в очереди заказа, готового к отправке в Sydafen
    public static void AddOrUpdateWaitingUpdateOrder(SydafenOrder sydafenOrder)
    {
        // A queued record matches when it has either the same order id or the same set server id,
        // so an update under either id replaces the older queued copy.
        Guid? valueById = _waitingUpdate?.GetAll()?.FirstOrDefault(
                i => !string.IsNullOrEmpty(i.Value) &&
                     IsSameWaitingOrder(JsonConvert.DeserializeObject<SydafenOrder>(i.Value), sydafenOrder))
                       .Key;

        if (valueById is not null)
            if (!valueById.Equals(Guid.Empty))
                _waitingUpdate?.Remove(valueById!.Value);

        _waitingUpdate?.AddOrUpdate(JsonConvert.SerializeObject(sydafenOrder));
    }

    private static bool IsSameWaitingOrder(SydafenOrder stored, SydafenOrder order)
    {
        if (stored is null || order is null)
            return false;

        if (!string.IsNullOrEmpty(order.Id) && order.Id == stored.Id)
            return true;

        return order.IdServer != null && stored.IdServer == order.IdServer;
    }

    // Удаление заказа из очереди на отправку в Sydafen
    public static void RemoveWaitingUpdateOrder(SydafenOrder sydafenOrder)
    {
        Guid? valueById = _waitingUpdate?.GetAll()?.FirstOrDefault(
                i => i.Key != Guid.Empty && !string.IsNullOrEmpty(i.Value) &&
                     IsSameWaitingOrder(JsonConvert.DeserializeObject<SydafenOrder>(i.Value), sydafenOrder))
                       .Key;

        if (valueById is not null)
            if (!valueById.Equals(Guid.Empty))
                _waitingUpdate?.Remove(valueById!.Value);
    }

    // Получение списка, готовые к отправке в Sydafen
    public static List<SydafenOrder> GetAllWaitingUpdateOrders()
    {
        if (_waitingUpdate?.GetAllEntities() is null || _waitingUpdate?.GetAllEntities().Count == 0)
            return new List<SydafenOrder>();

        List<string> orders = new(_waitingUpdate.GetAllEntities());
        List<SydafenOrder> sydafenOrders = new();

        orders.ForEach(
            i =>
            {
                sydafenOrders.Add(JsonConvert.DeserializeObject<SydafenOrder>(i));
            });

        return sydafenOrders;
    }
    #endregion

    #region Dispose
    public void Dispose()
    {
        _db?.Dispose();
    }
    #endregion

}
