using System;
using System.Collections.Generic;
using Get.KioskData.DTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// объект настроек СРП
    /// публикуемые значения
    /// </summary>
    public class SSTConfig
    {
        /// <summary>
        /// Id СРП
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Hostname устройства
        /// </summary>
        public string Hostname { get; set; }
        
        /// <summary>
        /// Mac адрес устройства
        /// </summary>
        public string MAC { get; set; }
        
        /// <summary>
        /// Код СРП
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Режим работы
        /// </summary>
        public WorkingState Mode { get; set; }
        
        /// <summary>
        /// Id ТТ, в которой установлен СРП
        /// </summary>
        public Guid? SalePointId { get; set; }
        
        /// <summary>
        /// Имя СРП
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Настройка на печать транспортера
        /// </summary>
        public bool PrintReports { get; set; }
        
        /// <summary>
        /// Режимы работы
        /// </summary>
        public List<WorkingState> WorkingModes { get; set; }
        
        /// <summary>
        /// Наименование транспорта 
        /// </summary>
        public string WorkThrough { get; set; }
        
        /// <summary>
        /// Визуальные настройки
        /// </summary>
        [JsonProperty("visualConfig")]
        public VisualConfig VisualConfig { get; set; } = new VisualConfig();
        
        /// <summary>
        /// ID столика по умолчанию
        /// </summary>
        public Guid? DefaultTableId { get; set; }
        
        /// <summary>
        /// ID столика на вывоз
        /// </summary>
        public Guid? TakeawayTableId { get; set; }
        
        /// <summary>
        /// ID порядка для заказа на вывоз
        /// </summary>
        public Guid? TakeawayOrderTypeId { get; set; }
        
        /// <summary>
        /// ID порядка для заказа
        /// </summary>
        public Guid? OrderTypeId { get; set; }
        
        /// <summary>
        /// Дата изменения конфигурации
        /// </summary>
        public DateTime? LastRevision { get; set; }

        /// <summary>
        /// Равны ли объекты или нет
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Any exception thrown while comparing makes the result false instead of escaping, for
            // example when this instance's VisualConfig has been set to null.
            try
            {
                if (obj == null) return false;
                // The "as" cast also accepts a type derived from SSTConfig, so such an object can
                // compare equal.
                var config = obj as SSTConfig;
                if (config == null)
                    return false;

                var idEquals = Id.Equals(config.Id);
                var hostnameEquals = Hostname == config.Hostname;
                var macEquals = MAC == config.MAC;
                var codeEquals = Code == config.Code;
                var modeEquals = Mode == config.Mode;
                // Nullable Guids compare by value, and two nulls count as equal. The same holds
                // for the other nullable ids and for LastRevision below.
                var salePointIdEquals = SalePointId.Equals(config.SalePointId);
                var nameEquals = Name == config.Name;
                var workThroughEquals = WorkThrough == config.WorkThrough;
                var printReports = PrintReports == config.PrintReports;
                // The other object's list is passed first. Order within the lists does not matter;
                // see CompareWorkingState.
                var workingModesEquals = CompareWorkingState(config.WorkingModes, WorkingModes);
                // A null VisualConfig on the other object gives false here, not an exception.
                var visualConfigEquals = VisualConfig.Equals(config.VisualConfig);
                var defaultTableIdEquals = DefaultTableId.Equals(config.DefaultTableId);
                var takeawayTableIdEquals = TakeawayTableId.Equals(config.TakeawayTableId);
                var takeawayOrderTypeIdEquals = TakeawayOrderTypeId.Equals(config.TakeawayOrderTypeId);
                var orderTypeIdEquals = OrderTypeId.Equals(config.OrderTypeId);
                var lastRevisionEquals = LastRevision.Equals(config.LastRevision);

                
                // Every compared field must match, so a single difference marks the config as
                // changed.
                return idEquals && hostnameEquals && macEquals && codeEquals && modeEquals && salePointIdEquals && nameEquals && printReports && workThroughEquals && workingModesEquals && visualConfigEquals && defaultTableIdEquals && takeawayTableIdEquals && lastRevisionEquals && takeawayOrderTypeIdEquals && orderTypeIdEquals;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Равентсво о списков рабочих состояний
        /// </summary>
        /// <param name="oldWorkingState">Старый список</param>
        /// <param name="newWorkingState">Новый список</param>
        /// <returns></returns>
        public bool CompareWorkingState(List<WorkingState> oldWorkingState, List<WorkingState> newWorkingState)
        {
            // Two null lists are equal. A null list and a non-null one are not equal, even when
            // the non-null list is empty.
            var result = true;
            if (oldWorkingState == null && newWorkingState != null)
                return false;
            if (oldWorkingState != null && newWorkingState == null)
                return false;
            if (oldWorkingState == null && newWorkingState == null)
                return true;

            // Lists of different length are never equal. With equal length, each state of the
            // first list must appear somewhere in the second, so order is ignored. Duplicates are
            // not counted: [A, A] against [A, B] gives true, while [A, B] against [A, A] gives
            // false.
            if (oldWorkingState.Count == newWorkingState.Count)
                foreach (var state in oldWorkingState)
                {
                    if (!newWorkingState.Contains((state)))
                    {
                        result = false;
                        return result;
                    }
                }
            else
                result = false;
            return result;
        }
    }
}
