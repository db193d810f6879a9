using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FenvoDex.OrdersStorageCells.Data.DTO.Orders
{
    /// <summary>
    /// Класс для десериализации данных заказа из FenvoDex.OrderStore
    /// </summary>
    [Serializable]
    public class OrderDataEntity
    {
        /// <summary>
        /// Идентификатор заказа в формате UUID
        /// </summary>
        [JsonPropertyName("order_id")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Номер заказа
        /// </summary>
        [JsonPropertyName("order_number")]
        public Int32 OrderNumber { get; set; }

        /// <summary>
        /// Время начала готовки заказа
        /// </summary>
        [JsonPropertyName("start_cooking_time")]
        public DateTime StartCookingTime { get; set; }

        /// <summary>
        /// Время окончания готовки заказа
        /// </summary>
        [JsonPropertyName("end_cooking_time")]
        public DateTime EndCookingTime { get; set; }

        /// <summary>
        /// Информация о ячейках заказа
        /// </summary>
        [JsonPropertyName("cellsInfo")]
        public CellsInfo CellsInfo { get; set; }
    }

    /// <summary>
    /// Информация о ячейках
    /// </summary>
    public class CellsInfo
    {
        /// <summary>
        /// Unlike the other properties, this key is camel-case rather than snake_case, so renaming
        /// it to match breaks reading stored orders. When the key is absent, Cells stays null
        /// rather than an empty list, and the same holds for CellsInfo on the order. A cell is
        /// identified by the pair of its number and cabinet number, since the same cell number can
        /// occur in different cabinets.
        /// </summary>
        [JsonPropertyName("cells")]
        public List<Cell> Cells { get; set; }
    }

    /// <summary>
    /// Информация о ячейке
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// Номер ячейки
        /// </summary>
        [JsonPropertyName("num")]
        public Int32 Number { get; set; }

        /// <summary>
        /// Номер шкафа с данной ячейкой
        /// </summary>
        [JsonPropertyName("cabinet_num")]
        public Int32 CabinetNumber { get; set; }
    }
}
