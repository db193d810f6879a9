/*
 * Gives each order a storage cell in the configured cabinet and books it for a time window,
 * keeping bookings in the store behind ISqlLiteService and copying the cell onto the order's
 * external data. Stale bookings are pruned first, and then the lowest unused index in the
 * configured range is taken. When every index is busy, the order is queued behind the booking that
 * ends soonest. TryWriteCellInfoToExternalData is the entry point: it prefers data already on the
 * order, then the stored booking, and only then allocates through TryWriteCellInfoToDb.
 */
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvoDex.OrdersStorageCells.Services
{
    internal class CellsService : ICellsService
    {
        private readonly ILog _log;
        private readonly ISqlLiteService _sqlLiteService;
        private readonly IConfigService _configService;
        private readonly IExternalDataService _externalDataService;

        #region Constructors

        public CellsService(ILog log, ISqlLiteService sqlLiteService, IConfigService configService, IExternalDataService externalDataService)
        {
            _log = log;
            _sqlLiteService = sqlLiteService;
            _configService = configService;
            _externalDataService = externalDataService;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Метод для получения свободной ячейки и времени её освобождения
        /// </summary>
        /// <returns>Ячейка и время её освобождения</returns>
        public (Cell, DateTime?) GetFreeCellInfo()
        {
            // Pruning first makes cells of gone, deleted or finished orders count as free below.
            UpdateFreeCellsIndexes();
            var savedEntities = _sqlLiteService.GetAll();
            var settings = _configService.Get();
            var currentCellIndex = settings.CellsStartIndex;
            var minimalEmptyCell = new Cell { Number = currentCellIndex, CabinetNumber = settings.CabinetNumber };
            if (savedEntities.Count == 0)
            {
                return (minimalEmptyCell, null);
            }
            // Only bookings holding a cell in this cabinet's range can block an index here.
            savedEntities = (savedEntities.Where(entity => entity.CellsInfo.Cells.Any(cell =>
            cell.Number >= settings.CellsStartIndex &&
            cell.Number <= settings.CellsEndIndex &&
            cell.CabinetNumber == settings.CabinetNumber)) ?? Array.Empty<OrderDataEntity>()).ToList();
            if (savedEntities.Count == 0)
            {
                return (minimalEmptyCell, null);
            }
            // Returns the first index in the range that no kept booking uses, with no free time;
            // e.g. range 1..3 with cells 1 and 2 booked gives cell 3. Matching is on Number only.
            while (currentCellIndex <= settings.CellsEndIndex)
            {
                if (savedEntities.Any(e => e.CellsInfo.Cells.Any(c => c.Number == currentCellIndex)))
                {
                    currentCellIndex++;
                    continue;
                }
                else
                {
                    minimalEmptyCell = new Cell { Number = currentCellIndex, CabinetNumber = settings.CabinetNumber };
                    return (minimalEmptyCell, null);
                }
            }
            // Every index is busy. Among bookings that no other booking on the same cell starts
            // right after, that is the last in each cell's queue, this picks the earliest
            // EndCookingTime and breaks ties by the lower cell number. The chain test works
            // because a queued booking starts exactly at the returned free time.
            OrderDataEntity lastCell = null;
            foreach (var item in savedEntities)
            {
                if (!savedEntities.Any(entity =>
                entity.CellsInfo.Cells.First().Number == item.CellsInfo.Cells.First().Number &&
                entity.StartCookingTime == item.EndCookingTime))
                {
                    if (lastCell is null)
                    {
                        lastCell = item;
                    }
                    else if (lastCell.EndCookingTime < item.EndCookingTime)
                    {
                        continue;
                    }
                    else if (lastCell.EndCookingTime == item.EndCookingTime &&
                        lastCell.CellsInfo.Cells.First().Number < item.CellsInfo.Cells.First().Number)
                    {
                        continue;
                    }
                    else
                    {
                        lastCell = item;
                    }
                }
            }
            return (lastCell.CellsInfo.Cells.First(), lastCell.EndCookingTime);
        }

        /// <summary>
        /// Removes each stored booking whose order can't be found, is deleted, or whose
        /// EndCookingTime has passed; the first cell is read only for the log line.
        /// </summary>
        public void UpdateFreeCellsIndexes()
        {
            var savedEntities = _sqlLiteService.GetAll();
            foreach (var entity in savedEntities)
            {
                var order = PluginContext.Operations.TryGetOrderById(entity.OrderId);
                if (order == null || order.Status == Resto.Front.Api.Data.Orders.OrderStatus.Deleted || entity.EndCookingTime <= DateTime.Now)
                {
                    var cell = entity.CellsInfo.Cells.First();
                    _sqlLiteService.Remove(entity.OrderId);
                    _log.Info($"Cell #{cell.Number} in cabinet #{cell.CabinetNumber} is free. Order #{entity.OrderNumber} ({entity.OrderId}) has been deleted from the database.");
                }
            }
        }

        public bool TryWriteCellInfoToExternalData(IOrder order, IOperationService os = null)
        {
            os = os ?? PluginContext.Operations;
            // Throws ConfigSettingsException when defaults had to be applied, before any cell is
            // assigned.
            _configService.CheckSettings();
            // Data already on the order wins, so repeated calls never reassign a cell.
            if (_externalDataService.TryGet(order, out CellsInfo cellsInfo))
            {
                return true;
            }
            else if (_sqlLiteService.TryGet(order.Id, out OrderDataEntity orderDataEntity))
            {
                if (!_externalDataService.Contains(order))
                {
                    _externalDataService.AddOrUpdate(order, orderDataEntity.CellsInfo, os);
                }
                return true;
            }
            else if (TryWriteCellInfoToDb(order, out orderDataEntity))
            {
                _externalDataService.AddOrUpdate(order, orderDataEntity.CellsInfo, os);
            }
            // Success is judged by reading the external data back through the given operation
            // service.
            return _externalDataService.TryGet(order, out cellsInfo, os);
        }

        /// <summary>
        /// Метод для записи номера ячейки в БД
        /// </summary>
        /// <param name="order">Гостевой заказ</param>
        /// <returns>В случае отсутствия заказа в базе данных, создаёт новый объект</returns>
        public bool TryWriteCellInfoToDb(IOrder order, out OrderDataEntity orderDataEntity)
        {
            // Each order id gets at most one booking; an existing one is returned unchanged.
            if (_sqlLiteService.TryGet(order.Id, out orderDataEntity)) return true;

            var (freeCell, cellFreeTime) = GetFreeCellInfo();
            var settings = _configService.Get();
            TimeSpan pickingTime = TimeSpan.FromMinutes(settings.OrderPickingTime);
            TimeSpan orderCookingTime = TimeSpan.FromMinutes(settings.OrderCookingTime);
            DateTime startCookingTime, endCookingTime;
            // A queued order starts when its cell frees, otherwise now. For example, picking 5 and
            // cooking 10 minutes with the cell free at 12:00 gives a window of 12:00 to 12:15.
            // That end time later drives pruning and queueing.
            startCookingTime = cellFreeTime ?? DateTime.Now;
            endCookingTime = startCookingTime + pickingTime + orderCookingTime;

            orderDataEntity = new OrderDataEntity
            {
                OrderId = order.Id,
                OrderNumber = order.Number,
                StartCookingTime = startCookingTime,
                EndCookingTime = endCookingTime,
                CellsInfo = new CellsInfo
                {
                    Cells = new List<Cell>(1) { freeCell }
                },
            };
            _sqlLiteService.AddOrUpdate(orderDataEntity);
            return orderDataEntity != null;
        }

        #endregion Methods
    }
}
