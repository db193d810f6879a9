using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// Класс описывает полноценные настройки кофемашины для работы со стороны сервера
    /// </summary>
    public class SKGeneralSettings
    {
        public SKGeneralSettings()
        {
            // Both lists start empty so callers can add to them directly; MeasuringUnitsFiscalTags
            // and PagesText stay null until set.
            this.AutoAddingDishes = new List<SKAutoAddingDish>();
            this.AutoRefreshTime = new List<string>();
        }

        /// <summary>
        /// Автодобавления блюд
        /// </summary>
        public List<SKAutoAddingDish> AutoAddingDishes { get; set; }

        public MeasuringUnitsFiscalTagsDTO MeasuringUnitsFiscalTags { get; set; }

        /// <summary>
        ///             Расписание для автоматического обновления устройства 
        /// </summary>
        public List<string> AutoRefreshTime { get; set; }

        /// <summary>
        ///  Идентификатор блюда со специальной ценой
        /// </summary>
        public Guid? PromoDishId { get; set; }

        /// <summary>
        ///             Наименование источника пришедшего заказа
        /// </summary>
        public string OrderOriginName { get; set; }

        /// <summary>
        /// Признак создания чека с типом поставки для оплаченного на кофемашине заказа
        /// </summary>
        public bool CreateDeliveryOrderAfterPayment { get; set; }

        /// <summary>
        ///Идентификатор источника для добавления к заказу
        /// </summary>
        public Guid? MarketingSourceId { get; set; }

        /// <summary>
        /// One primary and one secondary text per page; null when no page texts are set.
        /// </summary>
        public Dictionary<Page, PageText> PagesText { get; set; }
    }

    public class PageText
    {
        [JsonProperty("primary")]
        public string Primary { get; set; }

        [JsonProperty("secondary")]
        public string Secondary { get; set; }
    }

    /// <summary>
    /// Автодобавление блюда/товара
    /// </summary>
    public class SKAutoAddingDish
    {
        /// <summary>
        /// Id на кофемашене
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Добавлемое блюдо/товар
        /// </summary>
        [JsonProperty("addingDishId")]
        public Guid AddingDishId { get; set; }

        /// <summary>
        /// Добавлемой размер блюда/товара
        /// </summary>
        [JsonProperty("addingDishSizeId")]
        public Guid? AddingDishSizeId { get; set; }

        /// <summary>
        /// Сколько добавлять
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Тип добавления
        /// </summary>
        [JsonProperty("type")]
        public AutoAddingDishTypes Type { get; set; }

        /// <summary>
        /// Для какого вида заказа
        /// </summary>
        [JsonProperty("orderType")]
        public ForOrderTypeTypes OrderType { get; set; }

        /// <summary>
        /// Шкала
        /// </summary>
        [JsonProperty("scaleId")]
        public Guid? ScaleId { get; set; }

        /// <summary>
        /// Для какого блюда/товара, необходимо для кухонь
        /// </summary>
        [JsonProperty("dishId")]
        public Guid? DishId { get; set; }

        /// <summary>
        /// Для каждого блюда/товара
        /// </summary>
        [JsonProperty("forEveryDish")]
        public bool? ForEveryDish { get; set; }

        /// <summary>
        /// Для внутри \ снаружи
        /// </summary>
        [JsonProperty("inside")]
        public bool Inside { get; set; }

        /// <summary>
        /// Для какого размера блюда/товара, необходимо для кухонь
        /// </summary>
        [JsonProperty("dishSizeId")]
        public Guid? DishSizeId { get; set; }
    }
}
