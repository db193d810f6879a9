using Get.KioskData.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// Группа иерархии меню с её продуктами
    /// </summary>
    public class KioskHierarchy
    {
        [JsonProperty("id")]
        public Guid GroupId { get; set; }

        /// <summary>
        /// Null marks a top-level group; the JSON key is spelled "parrentId" and must stay so to
        /// match stored data.
        /// </summary>
        [JsonProperty("parrentId")]
        public Guid? ParrentGroupId { get; set; }

        /// <summary>
        /// Product ids in the order they are shown within the group.
        /// </summary>
        [JsonProperty("products")]
        public List<Guid> Products { get; set; }
    }

    /// <summary>
    /// Альтернативный сервер для регистрации на кофемашине
    /// </summary>
    public class SKRegistration
    {
        [JsonProperty("companyId")]
        public Guid? CompanyId { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }
    }

    #region Измерительные единицы измерения

    /// <summary>
    /// Тэги для передачи на кассу
    /// </summary>
    public class MeasuringUnitsFiscalTagsDTO
    {
        public MeasuringUnitsFiscalTagsDTO()
        {
        }

        /// <summary>
        /// The flag is not read; any call of this overload fills the default table.
        /// </summary>
        public MeasuringUnitsFiscalTagsDTO(bool setDefaultSettings)
        {
            SetDefault();
        }

        /// <summary>
        /// Записи о единицах измерения
        /// </summary>
        public List<MeasuringUnitFiscalTagDTO> Entities { get; set; }

        /// <summary>
        /// Получить тэг для измерительной единицы
        /// </summary>
        public int? GetFiscalTag(string measuringUnit)
        {
            // Throws if Entities is null; returns null for an unknown unit, and on duplicate names
            // the first entry wins. Matching is exact and case-sensitive.
            return Entities.FirstOrDefault(x => x.UnitName == measuringUnit)?.Tag;
        }

        private void SetDefault()
        {
            // Default unit-to-tag table: "шт" maps to 0, "кг" to 11, and the catch-all "-" to 255.
            Entities = new List<MeasuringUnitFiscalTagDTO>
            {
                new MeasuringUnitFiscalTagDTO("шт",0),
                new MeasuringUnitFiscalTagDTO("г", 10),
                new MeasuringUnitFiscalTagDTO("кг", 11),
                new MeasuringUnitFiscalTagDTO("мл", 40),
                new MeasuringUnitFiscalTagDTO("л", 41),
                new MeasuringUnitFiscalTagDTO("-", 255),
            };
        }
    }

    /// <summary>
    /// Тэг для передачи на кассу по измерительной единицы
    /// </summary>
    public class MeasuringUnitFiscalTagDTO
    {
        public MeasuringUnitFiscalTagDTO()
        {

        }

        public MeasuringUnitFiscalTagDTO(string unitName, int tag)
        {
            UnitName = unitName;
            Tag = tag;
        }

        /// <summary>
        /// Название измерительного юнита
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// Тэг фискализации соответствующий единице
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// True when the unit name is one of the default table's names, whatever its tag.
        /// </summary>
        public bool CheckIsDefault()
        {
            return _defaultUnitNames.Contains(UnitName);
        }

        /// <summary>
        /// Must list the same names as SetDefault, or default entries stop being recognised.
        /// </summary>
        private static readonly IReadOnlyList<string> _defaultUnitNames = new List<string>
        {
            "шт",
            "г",
            "кг",
            "мл",
            "л",
            "-",
        };
    }

    #endregion
}
