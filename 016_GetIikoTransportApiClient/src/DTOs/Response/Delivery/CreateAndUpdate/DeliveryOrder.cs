using System;
using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Заказ по доставке
    /// </summary>
    public class DeliveryOrder : Order
    {
        /// <summary>
        /// Id родительского заказа на доставку, не используется, всегда null
        /// </summary>
        [JsonProperty("parentDeliveryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ParentDeliveryId;
        
        /// <summary>
        /// Адрес клиента, необходимо всегда указывать
        /// </summary>
        [JsonProperty("deliveryPoint", NullValueHandling = NullValueHandling.Ignore)]
        public DeliveryPoint DeliveryPoint;
        
        /// <summary>
        /// Отмена доставки
        /// </summary>
        [JsonProperty("cancelInfo", NullValueHandling = NullValueHandling.Ignore)]
        public CancelInfo CancelInfo;
        
        /// <summary>
        /// Информация о курьере
        /// </summary>
        [JsonProperty("courierInfo", NullValueHandling = NullValueHandling.Ignore)]
        public CourierInfo CourierInfo;
        
        /// <summary>
        /// Дата, до которой заказ должен быть выполнен: оставить пустым, в ближайшее время или задать конкретную дату, не
        /// используется, всегда текущая дата и время
        /// </summary>
        [JsonProperty("completeBefore")]
        public DateTime CompleteBefore;
        
        /// <summary>
        /// Время подтверждения доставки: готовим сейчас или отложенный заказ
        /// </summary>
        [JsonProperty("whenConfirmed", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenConfirmed;
        
        /// <summary>
        /// Время ручной печати доставки (не касается автоматический печати)
        /// </summary>
        [JsonProperty("whenPrinted", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenPrinted;

        /// <summary>
        /// Время окончания приготовления, не используется
        /// </summary>
        [JsonProperty("whenCookingCompleted", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenCookingCompleted;
        
        /// <summary>
        /// Дата, время отправки заказа из ресторана (заказ вышел из ресторана)
        /// </summary>
        [JsonProperty("whenSended", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenSended;
        
        /// <summary>
        /// Время доставки, не используется 
        /// </summary>
        [JsonProperty("whenDelivered", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? WhenDelivered;
        
        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
        
        /// <summary>
        /// Проблемы
        /// </summary>
        [JsonProperty("problem", NullValueHandling = NullValueHandling.Ignore)]
        public Problem Problem;
        
        /// <summary>
        /// Информация об операторе
        /// </summary>
        [JsonProperty("operator", NullValueHandling = NullValueHandling.Ignore)]
        public Operator Operator;
        
        /// <summary>
        /// Информация об источнике рекламы (если есть)
        /// </summary>
        [JsonProperty("marketingSource", NullValueHandling = NullValueHandling.Ignore)]
        public MarketingSource MarketingSource;
        
        /// <summary>
        /// Время доставки в минутах
        /// </summary>
        [JsonProperty("deliveryDuration", NullValueHandling = NullValueHandling.Ignore)]
        public long? DeliveryDuration;
        
        /// <summary>
        /// Индекс в маршруте курьера
        /// </summary>
        [JsonProperty("indexInCourierRoute", NullValueHandling = NullValueHandling.Ignore)]
        public int? IndexInCourierRoute;
        
        /// <summary>
        /// Datetime, когда должен начаться процесс готовки.
        /// Для заказов на доставку совпадает со временем, к которому необходимо доставить заказ по умолчанию.
        /// </summary>
        [JsonProperty("cookingStartTime", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime CookingStartTime;
        
        /// <summary>
        /// Id доставки, из которой была перенесена данная доставка
        /// </summary>
        [JsonProperty("movedFromDeliveryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedFromDeliveryId;

        /// <summary>
        /// Id группы доставки, из которой была перенесена данная доставка
        /// </summary>
        [JsonProperty("movedFromTerminalGroupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedFromTerminalGroupId;

        /// <summary>
        /// Id ресторана доставки, из которого был перенесён заказ
        /// </summary>
        [JsonProperty("movedFromOrganizationId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedFromOrganizationId;

        /// <summary>
        /// Внешняя служба доставки
        /// </summary>
        [JsonProperty("externalCourierService", NullValueHandling = NullValueHandling.Ignore)]
        public ExternalCourierService ExternalCourierService;
        
        /// <summary>
        /// Id доставки, в которую была перенесена данная доставка
        /// </summary>
        [JsonProperty("movedToDeliveryId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedToDeliveryId;
        
        /// <summary>
        /// Id группы доставки, в которую была вынесена данная доставка
        /// </summary>
        [JsonProperty("movedToTerminalGroupId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedToTerminalGroupId;
        
        /// <summary>
        /// Id ресторана доставки, в который был перенесён заказ
        /// </summary>
        [JsonProperty("movedToOrganizationId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MovedToOrganizationId;
    }
}
