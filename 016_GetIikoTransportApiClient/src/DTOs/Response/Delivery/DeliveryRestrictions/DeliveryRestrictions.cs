using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.DeliveryRestrictions
{
    /// <summary>
    /// Адрес
    /// </summary>
    public class Address
    {
        /// <summary>
        /// Идентификатор улицы
        /// </summary>
        [JsonProperty("streetId")]
        public Guid StreetId;

        /// <summary>
        /// Индекс
        /// </summary>
        [JsonProperty("postcode")]
        public string Postcode;

        /// <summary>
        /// Номера домов
        /// </summary>
        [JsonProperty("houses")]
        public Houses Houses;
    }

    /// <summary>
    /// Разрешенные условия доставки
    /// </summary>
    public class AllowedItem
    {
        /// <summary>
        /// Идентификатор тказходной группы терминалов для запуска заказа на приготовление
        /// </summary>
        [JsonProperty("terminalGroupId")]
        public Guid TerminalGroupId;

        /// <summary>
        /// Идентификатор ресторана
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Время доставки
        /// </summary>
        [JsonProperty("deliveryDurationInMinutes")]
        public long DeliveryDurationInMinutes;

        /// <summary>
        /// Имя зоны доставки
        /// </summary>
        [JsonProperty("zone", NullValueHandling = NullValueHandling.Ignore)]
        public string Zone;

        /// <summary>
        /// Идентификатор продукта доставки
        /// </summary>
        [JsonProperty("deliveryServiceProductId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? DeliveryServiceProductId;
    }

    /// <summary>
    /// Координаты
    /// </summary>
    public class Coordinate
    {
        /// <summary>
        /// Широта
        /// </summary>
        [JsonProperty("latitude")]
        public decimal Latitude;

        /// <summary>
        /// Долгота
        /// </summary>
        [JsonProperty("longitude")]
        public decimal Longitude;
    }

    /// <summary>
    /// Ограничения доставки
    /// </summary>
    public class DeliveryRestriction
    {
        /// <summary>
        /// Идентификатор ресторана
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Тип сервиса геокодинга (0 — встроенный, 2 — Bing, 4 — Яндекс.Карты)
        /// </summary>
        [JsonProperty("deliveryGeocodeServiceType")]
        public int DeliveryGeocodeServiceType;

        /// <summary>
        /// URL карты Яндекс.Карт или Bing Maps, на которой размещены зоны доставки
        /// </summary>
        [JsonProperty("deliveryRegionsMapUrl")]
        public string DeliveryRegionsMapUrl;

        /// <summary>
        /// Среднее время доставки (если не задано в <see cref="Restriction"/>)
        /// </summary>
        [JsonProperty("defaultDeliveryDurationInMinutes")]
        public long DefaultDeliveryDurationInMinutes;

        /// <summary>
        /// Время получения самовывозом (если не задано в <see cref="Restriction"/>)
        /// </summary>
        [JsonProperty("defaultSelfServiceDurationInMinutes")]
        public long DefaultSelfServiceDurationInMinutes;

        /// <summary>
        /// UseSameDeliveryDuration = false -  Сроки доставки определяются временем доставки и приготовления
        /// </summary>
        [JsonProperty("useSameDeliveryDuration")]
        public bool UseSameDeliveryDuration;

        /// <summary>
        /// UseSameMinSum = false - У базовой записи в расписании не указывается минимальная сумма заказа, она указывается в записях в расписании для каждого дня недели.
        /// Если указано значение свойства, которое не согласуются с записями для дней недели, то этот параметр будет проигнорирован.
        /// </summary>
        [JsonProperty("useSameMinSum")]
        public bool UseSameMinSum;

        /// <summary>
        /// Минимальная сумма заказа для доставки
        /// </summary>
        [JsonProperty("defaultMinSum")]
        public decimal DefaultMinSum;

        /// <summary>
        /// UseSameWorkTimeInterval = false  - У базовой записи в расписании не указывается время действия ограничения, оно указывается для каждой записи в расписании.
        /// </summary>
        [JsonProperty("useSameWorkTimeInterval")]
        public bool UseSameWorkTimeInterval;

        /// <summary>
        /// Время начала действия ограничения
        /// </summary>
        [JsonProperty("defaultFrom")]
        public int DefaultFrom;

        /// <summary>
        /// Время конца действия ограничения
        /// </summary>
        [JsonProperty("defaultTo")]
        public int DefaultTo;

        /// <summary>
        /// UseSameRestrictionsOnAllWeek = false  В этом случае в расписании указываются разные часы работы по дням недели.
        /// </summary>
        [JsonProperty("useSameRestrictionsOnAllWeek")]
        public bool UseSameRestrictionsOnAllWeek;

        /// <summary>
        /// Ограничения
        /// </summary>
        [JsonProperty("restrictions")]
        public List<Restriction> Restrictions;

        /// <summary>
        /// Зоны доставки
        /// </summary>
        [JsonProperty("deliveryZones")]
        public List<DeliveryZone> DeliveryZones;

        /// <summary>
        /// RejectOnGeocodingError = false – заказы с невалидным адресом первоначально будут отправлены в проверяемое состояние (“Ошибка”, как обычные заказы).
        /// </summary>
        [JsonProperty("rejectOnGeocodingError")]
        public bool RejectOnGeocodingError;

        /// <summary>
        /// AddDeliveryServiceCost = false – продукт доставки не добавляется к стоимости заказа.
        /// </summary>
        [JsonProperty("addDeliveryServiceCost")]
        public bool AddDeliveryServiceCost;

        /// <summary>
        /// UseSameDeliveryServiceProduct = false – продукт указывается в настройках записей расписания.
        /// </summary>
        [JsonProperty("useSameDeliveryServiceProduct")]
        public bool UseSameDeliveryServiceProduct;

        /// <summary>
        /// Идентификатор продукта доставки (если <see cref="UseSameDeliveryServiceProduct"/> = true)
        /// </summary>
        [JsonProperty("defaultDeliveryServiceProductId")]
        public Guid? DefaultDeliveryServiceProductId;

        /// <summary>
        /// UseExternalAssignationService = true – используется внешний сервис регистрации
        /// </summary>
        [JsonProperty("useExternalAssignationService")]
        public bool UseExternalAssignationService;

        /// <summary>
        /// FrontTrustsCallCenterCheck = false – верификация заказов сервером доверения на стороне доставки не проводится
        /// </summary>
        [JsonProperty("frontTrustsCallCenterCheck")]
        public bool FrontTrustsCallCenterCheck;

        /// <summary>
        /// ExternalAssignationServiceUrl – URL сервиса регистрации (если <see cref="UseExternalAssignationService"/> = true)
        /// </summary>
        [JsonProperty("externalAssignationServiceUrl")]
        public string ExternalAssignationServiceUrl;

        /// <summary>
        /// RequireExactAddressForGeocoding = true – для улиц, в которых указаны и зоны доставки, и границы города, заказ можно зарегистрировать только при полностью верно указанном адресе, 
        /// иначе - при валидном названии улицы.
        /// </summary>
        [JsonProperty("requireExactAddressForGeocoding")]
        public bool RequireExactAddressForGeocoding;

        /// <summary>
        /// ZonesMode = 0 – используются зоны доставки, заданные изначально.
        /// </summary>
        [JsonProperty("zonesMode")]
        public int ZonesMode;

        /// <summary>
        /// AutoAssignExternalDeliveries = false – не распределять доставки по курьерам автоматически
        /// </summary>
        [JsonProperty("autoAssignExternalDeliveries")]
        public bool AutoAssignExternalDeliveries;

        /// <summary>
        /// ActionOnValidationRejection = 0 – устанавливается в Error.
        /// </summary>
        [JsonProperty("actionOnValidationRejection")]
        public int ActionOnValidationRejection;
    }

    /// <summary>
    /// Зона доставки
    /// </summary>
    public class DeliveryZone
    {
        /// <summary>
        /// Идентификатор зоны доставки
        /// </summary>
        [JsonProperty("name")]
        public string Name ;

        /// <summary>
        /// Координаты точек границ зоны доставки
        /// </summary>
        [JsonProperty("coordinates")] 
        public List<Coordinate> Coordinates;

        /// <summary>
        /// Адреса
        /// </summary>
        [JsonProperty("addresses")]
        public List<Address> Addresses;
    }

    /// <summary>
    /// Номера домов
    /// </summary>
    public class Houses
    {
        /// <summary>
        /// Тип
        /// </summary>
        [JsonProperty("type")]
        public int Type;

        /// <summary>
        /// Начальное значение
        /// </summary>
        [JsonProperty("startingNumber")]
        public int StartingNumber;

        /// <summary>
        /// Конечное значение
        /// </summary>
        [JsonProperty("maxNumber")] 
        public int MaxNumber;

        /// <summary>
        /// Неограничено
        /// </summary>
        [JsonProperty("isUnlimitedRange")]
        public bool IsUnlimitedRange ;

        /// <summary>
        /// Спецификации номеров
        /// </summary>
        [JsonProperty("specificNumbers")]
        public List<string> SpecificNumbers;
    }

    /// <summary>
    /// Координаты
    /// </summary>
    public class Location
    {
        /// <summary>
        /// Широта 
        /// </summary>
        [JsonProperty("latitude")]
        public decimal Latitude ;

        /// <summary>
        /// Долгота 
        /// </summary>
        [JsonProperty("longitude")] 
        public decimal Longitude;
    }

    /// <summary>
    /// Данные об отказе
    /// </summary>
    public class RejectedItem
    {
        /// <summary>
        /// Идентификатор группы терминалов
        /// </summary>
        [JsonProperty("terminalGroupId")]
        public Guid? TerminalGroupId;

        /// <summary>
        /// Идентификатор ресторана
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid? OrganizationId;

        /// <summary>
        /// Название зоны доставки
        /// </summary>
        [JsonProperty("zone", NullValueHandling = NullValueHandling.Ignore)]
        public string Zone;

        /// <summary>
        /// Код причины отказа
        /// </summary>
        [JsonProperty("rejectCode")]
        public string RejectCode ;

        /// <summary>
        /// Сообщение об отказе
        /// </summary>
        [JsonProperty("rejectHint")]
        public string RejectHint;

        /// <summary>
        /// Описание причины
        /// </summary>
        [JsonProperty("rejectItemData", NullValueHandling = NullValueHandling.Ignore)]
        public RejectItemData RejectItemData ;
    }

    /// <summary>
    /// Описание причины
    /// </summary>
    public class RejectItemData
    {
        /// <summary>
        /// Start of the period from the reject data. It is kept as the raw string from JSON and
        /// never parsed into a DateTime here, so its format is whatever the server sends. Any
        /// comparison with a date needs explicit parsing at the call site, which must handle text
        /// that does not parse. NullValueHandling.Ignore means a missing key or a JSON null both
        /// leave the field null, and the two cases cannot be told apart afterwards. This class has
        /// no XML summaries on its members, so these comments are the only description of them.
        /// </summary>
        [JsonProperty("dateFrom", NullValueHandling = NullValueHandling.Ignore)]
        public string DateFrom;

        /// <summary>
        /// End of the period. Like DateFrom it is raw text with no parsing or validation here.
        /// Nothing in this type checks that it comes after DateFrom, or that both are present
        /// together, so either one can be null while the other is set. Code that builds a range
        /// from the pair must handle a missing end and an end that falls before the start.
        /// </summary>
        [JsonProperty("dateTo", NullValueHandling = NullValueHandling.Ignore)]
        public string DateTo ;

        /// <summary>
        /// Week days allowed by the restriction, kept as a list of strings exactly as received.
        /// This is a different shape from Restriction.WeekMap, which is a single int. Code that
        /// matches a reject against a restriction cannot compare the two directly and has to
        /// convert one into the other. A null list means the key was missing or null, while an
        /// empty list means the server sent an empty array, and the two should not be treated the
        /// same. The list may hold duplicates, since nothing here removes them.
        /// </summary>
        [JsonProperty("allowedWeekDays", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> AllowedWeekDays ;

        /// <summary>
        /// Minimum order sum tied to the reject. It is a decimal?, so the absence of a value stays
        /// null and does not become zero. Zero is a valid minimum meaning no lower limit was sent
        /// as a number, and null means no minimum came with this reject at all. Using the value
        /// with GetValueOrDefault or a cast to decimal erases that difference. This is the same
        /// pattern as Restriction.MinSum, which is nullable too, unlike
        /// DeliveryRestriction.DefaultMinSum, which is a plain decimal.
        /// </summary>
        [JsonProperty("minSum", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MinSum ;
    }

    /// <summary>
    /// Ограничение
    /// </summary>
    public class Restriction
    {
        /// <summary>
        /// Минимальная сумма
        /// </summary>
        [JsonProperty("minSum")]
        public decimal? MinSum;
        
        /// <summary>
        /// Идентификатор группы терминалов
        /// </summary>
        [JsonProperty("terminalGroupId")] 
        public Guid? TerminalGroupId ;

        /// <summary>
        /// Идентификатор ресторана
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid? OrganizationId ;

        /// <summary>
        /// Имя зоны
        /// </summary>
        [JsonProperty("zone")]
        public string Zone ;

        /// <summary>
        /// Числовое представления дней недели 
        /// </summary>
        [JsonProperty("weekMap")]
        public int WeekMap;

        /// <summary>
        /// Время начала действия ограничения
        /// </summary>
        [JsonProperty("from")]
        public int? From ;

        /// <summary>
        /// Время конца действия ограничения
        /// </summary>
        [JsonProperty("to")]
        public int? To ;

        /// <summary>
        /// Приоритет
        /// </summary>
        [JsonProperty("priority")]
        public int Priority ;

        /// <summary>
        /// Время доставки
        /// </summary>
        [JsonProperty("deliveryDurationInMinutes")]
        public long DeliveryDurationInMinutes;

        /// <summary>
        /// Идентификатор продукта доставки
        /// </summary>
        [JsonProperty("deliveryServiceProductId")]
        public Guid? DeliveryServiceProductId ;
    }
}
