using System;

namespace FenvoDex.OrdersStorageCells.Data.DTO.Config
{
    /// <summary>
    /// Настройки плагина
    /// </summary>
    [Serializable]
    public class PluginSettings
    {
        /// <summary>
        /// Explicit parameterless constructor keeps the type constructible by serializers and
        /// config loaders that require one. Unset numeric settings stay 0 and the two strings stay
        /// null until a loader assigns them.
        /// </summary>
        public PluginSettings()
        {
        }

        /// <summary>
        /// Номер шкафа
        /// </summary>
        public Int32 CabinetNumber { get; set; }

        /// <summary>
        /// Номер ячейки с которой начинается генерация
        /// </summary>
        public Int32 CellsStartIndex { get; set; }

        /// <summary>
        /// Номер ячейки которой заканчивается генерация
        /// </summary>
        public Int32 CellsEndIndex { get; set; }

        /// <summary>
        /// Время приготовления в секундах
        /// </summary>
        public Int32 OrderCookingTime { get; set; }

        /// <summary>
        /// Время открытия ячейки в секундах
        /// </summary>
        public Int32 OrderPickingTime { get; set; }

        /// <summary>
        /// Атрибут заказа: Источник
        /// </summary>
        public String KioskOrdersOriginName { get; set; }

        /// <summary>
        /// Тег внешних данных
        /// Данные id и кол-во позиций заказа для поиска в словаре данных Pelterel -> FID_EXTERNAL_INFO
        /// </summary>
        public String ExternalDataKey { get; set; }
    }
}
