using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Get.IikoTransportApiClient.DTOs.Response.Generals;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.RetrieveDeliveryOrders
{
    /// <summary>
    /// Адрес
    /// </summary>
    public class Address
    {
        /// <summary>
        /// Улица
        /// </summary>
        [JsonProperty("street")]
        public Street Street;
        
        /// <summary>
        /// Почтовый индекс
        /// </summary>
        [JsonProperty("index", NullValueHandling = NullValueHandling.Ignore)]
        public string Index;

        /// <summary>
        /// Дом
        /// </summary>
        [JsonProperty("house")]
        public string House;

        /// <summary>
        /// Корпус
        /// </summary>
        [JsonProperty("building", NullValueHandling = NullValueHandling.Ignore)]
        public string Building;

        /// <summary>
        /// Квартира
        /// </summary>
        [JsonProperty("flat", NullValueHandling = NullValueHandling.Ignore)]
        public string Flat;

        /// <summary>
        /// Подъезд
        /// </summary>
        [JsonProperty("entrance", NullValueHandling = NullValueHandling.Ignore)]
        public string Entrance;

        /// <summary>
        /// Эта
        /// </summary>
        [JsonProperty("floor", NullValueHandling = NullValueHandling.Ignore)]
        public string Floor;

        /// <summary>
        /// Код домофона
        /// </summary>
        [JsonProperty("doorphone", NullValueHandling = NullValueHandling.Ignore)]
        public string Doorphone;

        /// <summary>
        /// Область
        /// </summary>
        [JsonProperty("region")]
        public Region Region;
    }

    /// <summary>
    /// Информация об отмене заказа
    /// </summary>
    public class CancelInfo
    {
        /// <summary>
        /// Время отмены
        /// </summary>
        [JsonProperty("whenCancelled")] 
        public DateTime WhenCancelled;

        /// <summary>
        /// Причина отмены
        /// </summary>
        [JsonProperty("cause")] 
        public Cause Cause;

        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
    }

    /// <summary>
    /// Причина отмены
    /// </summary>
    public class Cause
    {
        /// <summary>
        /// Идентификатор группы причин отмены
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя группы причин отмены
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }

    /// <summary>
    /// Город
    /// </summary>
    public class City
    {
        /// <summary>
        /// Идентификатор города
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя города
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }

    /// <summary>
    /// Координаты
    /// </summary>
    public class Coordinates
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
    /// Курьер
    /// </summary>
    public class Courier
    {
        /// <summary>
        /// Идентификатор курьера
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя курьера
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Телефон курьера
        /// </summary>
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;
    }

    /// <summary>
    /// Информация о курьере
    /// </summary>
    public class CourierInfo
    {
        /// <summary>
        /// Курьер
        /// </summary>
        [JsonProperty("courier")]
        public Courier Courier;

        /// <summary>
        /// С сервера Дом.ру переводит в значение True когда курьер выбран вручную в iikoOffice.
        /// В этом случае поле Courier заполняется, а ExternalCourierService остается пустым.
        /// Все сообщения о статусах от Дом.ру в этом случае игнорируются.
        /// Когда это поле выставлено, перепоиск не работает.
        /// </summary>
        [JsonProperty("isCourierSelectedManually")]
        public bool IsCourierSelectedManually;
    }

    public class DeliveryOrder : Order
    {
        /// <summary>
        /// Идентификатор основной доставки.
        /// Присутствует если доставка является дочерней.
        /// </summary>
        [JsonProperty("parentDeliveryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ParentDeliveryId;

        /// <summary>
        /// Координаты и адрес доставки
        /// </summary>
        [JsonProperty("deliveryPoint", NullValueHandling = NullValueHandling.Ignore)]
        public DeliveryPoint DeliveryPoint;

        /// <summary>
        /// Информация об отмене доставки
        /// </summary>
        [JsonProperty("cancelInfo", NullValueHandling = NullValueHandling.Ignore)]
        public CancelInfo CancelInfo;

        /// <summary>
        /// Данные курьера
        /// </summary>
        [JsonProperty("courierInfo", NullValueHandling = NullValueHandling.Ignore)]
        public CourierInfo CourierInfo;

        /// <summary>
        /// Время, до которого обязательно должен быть доставлен заказ. Отсчитывается от сроков,
        /// указанных в справочнике зон доставки и требований к заказам.
        /// </summary>
        [JsonProperty("completeBefore")]
        public DateTime CompleteBefore;

        /// <summary>
        /// Дата/время подтверждения заказа
        /// </summary>
        [JsonProperty("whenConfirmed", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenConfirmed;

        /// <summary>
        /// Дата/время печати
        /// </summary>
        [JsonProperty("whenPrinted", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenPrinted;

        /// <summary>
        /// Дата/время приготовления
        /// </summary>
        [JsonProperty("whenCookingCompleted", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenCookingCompleted;

        /// <summary>
        /// Дата/время отправки
        /// </summary>
        [JsonProperty("whenSended", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenSended;

        /// <summary>
        /// Дата/время доставки
        /// </summary>
        [JsonProperty("whenDelivered", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenDelivered;

        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;

        /// <summary>
        /// Информация о возникших проблемы при доставке
        /// </summary>
        [JsonProperty("problem", NullValueHandling = NullValueHandling.Ignore)]
        public Problem Problem;

        /// <summary>
        /// Оператор колл-центра
        /// </summary>
        [JsonProperty("operator", NullValueHandling = NullValueHandling.Ignore)]
        public Operator Operator;

        /// <summary>
        /// Маркетинговый источник
        /// </summary>
        [JsonProperty("marketingSource", NullValueHandling = NullValueHandling.Ignore)]
        public MarketingSource MarketingSource;

        /// <summary>
        /// Фактическая продолжительность доставки
        /// </summary>
        [JsonProperty("deliveryDuration", NullValueHandling = NullValueHandling.Ignore)]
        public long? DeliveryDuration;

        /// <summary>
        /// Индекс в маршруте курьера
        /// </summary>
        [JsonProperty("indexInCourierRoute", NullValueHandling = NullValueHandling.Ignore)]
        public int? IndexInCourierRoute;

        /// <summary>
        /// Время запуска заказа на приготовление
        /// </summary>
        [JsonProperty("cookingStartTime")]
        public DateTime CookingStartTime;

        /// <summary>
        /// Идентификатор ранее исходной заявки для перенесенных
        /// </summary>
        [JsonProperty("movedFromDeliveryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedFromDeliveryId;

        /// <summary>
        /// Идентификатор группы терминалов с которой перенесена
        /// </summary>
        [JsonProperty("movedFromTerminalGroupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedFromTerminalGroupId;

        /// <summary>
        /// Идентификатор ресторана с которого перенесена
        /// </summary>
        [JsonProperty("movedFromOrganizationId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedFromOrganizationId;

        /// <summary>
        /// Сервис внешнего курьера
        /// </summary>
        [JsonProperty("externalCourierService", NullValueHandling = NullValueHandling.Ignore)]
        public ExternalCourierService ExternalCourierService;

        /// <summary>
        /// Идентификатор новой созданной заявки
        /// </summary>
        [JsonProperty("movedToDeliveryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedToDeliveryId;

        /// <summary>
        /// Идентификатора группы терминалов в которую перенесена
        /// </summary>
        [JsonProperty("movedToTerminalGroupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedToTerminalGroupId;

        /// <summary>
        /// Идентификатор ресторана в который перенесена
        /// </summary>
        [JsonProperty("movedToOrganizationId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedToOrganizationId;
    }

    /// <summary>
    /// Координаты и адрес доставки
    /// </summary>
    public class DeliveryPoint
    {
        /// <summary>
        /// Координаты
        /// </summary>
        [JsonProperty("coordinates", NullValueHandling = NullValueHandling.Ignore)]
        public Coordinates Coordinates;

        /// <summary>
        /// Адрес
        /// </summary>
        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public Address Address;

        /// <summary>
        /// Идентификатор в системе дадататы
        /// </summary>
        [JsonProperty("externalCartographyId", NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalCartographyId;

        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
    }

    /// <summary>
    /// Сервис внешнего курьера
    /// </summary>
    public class ExternalCourierService
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }

    /// <summary>
    /// Маркетинговый источник
    /// </summary>
    public class MarketingSource
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }

    /// <summary>
    /// Оператор колл-центра
    /// </summary>
    public class Operator
    {
        /// <summary>
        /// Идентификатор оператора
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя оператора
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Телефон оператора
        /// </summary>
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;
    }

    /// <summary>
    /// Информация о заказе (контракт)
    /// </summary>
    public class DeliveryOrderInfo
    {
        /// <summary>
        /// ID заказа на стороне сервиса
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// POS ID заказа
        /// </summary>
        [JsonProperty("posId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? PosId;

        /// <summary>
        /// 	External number ID
        /// </summary>
        [JsonProperty("externalNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalNumber;

        /// <summary>
        /// Organization identifier of the order. It is a non-nullable Guid with no
        /// NullValueHandling. A missing key leaves it at its default value, and an explicit JSON
        /// null makes deserialization throw rather than yield an empty identifier. This record
        /// wraps the order: CreationStatus and ErrorInfo describe how the creation went, and
        /// OrderInfo carries the order itself. Because OrderInfo is declared with
        /// NullValueHandling.Ignore, it can be null, for example when only ErrorInfo is filled.
        /// Read CreationStatus or check OrderInfo for null before going into the nested order.
        /// Timestamp is a plain long taken from the reply as is; this type does not convert it to a
        /// date or compare it with anything.
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Timestamp файлового сервера из источника.
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp;

        /// <summary>
        /// Статус создания
        /// </summary>
        [JsonProperty("creationStatus")]
        public string CreationStatus;

        /// <summary>
        /// Информация об ошибке создания заказа
        /// </summary>
        [JsonProperty("errorInfo", NullValueHandling = NullValueHandling.Ignore)]
        public ErrorInfo ErrorInfo;

        /// <summary>
        /// Информация о заказе
        /// </summary>
        [JsonProperty("order", NullValueHandling = NullValueHandling.Ignore)]
        public DeliveryOrder OrderInfo;
    }

    /// <summary>
    /// Список заказов по организации
    /// </summary>
    public class OrdersByOrganization
    {
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Информация о заведениях
        /// </summary>
        [JsonProperty("orders")]
        public List<DeliveryOrderInfo> Orders;
    }

    /// <summary>
    /// Информация о возникших проблемы при доставке
    /// </summary>
    public class Problem
    {
        /// <summary>
        /// Сервер устанавливает TRUE при возникновении ошибок на стороне заведения или доставщика.
        /// </summary>
        [JsonProperty("hasProblem")] 
        public bool HasProblem;

        /// <summary>
        /// Описание проблемы
        /// </summary>
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description;
    }

    /// <summary>
    /// Область
    /// </summary>
    public class Region
    {
        /// <summary>
        /// Идентификатор региона
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя региона
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }

    /// <summary>
    /// Причина отмены заказа
    /// </summary>
    public class RemovalType
    {
        /// <summary>
        /// Идентификатор причины
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя причины
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }

    /// <summary>
    /// Улица
    /// </summary>
    public class Street
    {
        /// <summary>
        /// Идентификатор улицы
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Имя улици
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Город
        /// </summary>
        [JsonProperty("city")]
        public City City;
    }
}
