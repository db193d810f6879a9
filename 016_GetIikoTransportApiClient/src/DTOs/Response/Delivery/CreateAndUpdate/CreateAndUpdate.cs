using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Адрес (контракт)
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
        /// 	Корпус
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
        /// Этаж
        /// </summary>
        [JsonProperty("floor", NullValueHandling = NullValueHandling.Ignore)]
        public string Floor;

        /// <summary>
        /// Код домофона
        /// </summary>
        [JsonProperty("doorphone", NullValueHandling = NullValueHandling.Ignore)]
        public string Doorphone;

        /// <summary>
        /// Регион
        /// </summary>
        [JsonProperty("region", NullValueHandling = NullValueHandling.Ignore)]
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
        /// Идентификатор причины отмены
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Наименование причины отмены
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
        /// Наименование города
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
    /// Курьер (контракт)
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
}
