using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Delivery.CreateAndUpdate;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.DiscountsAndPromotions;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
   /// <summary>
   /// Заказ
   /// </summary>
   [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
   public class Order
    {
        /// <summary>
        /// Id заказа (если есть), сервер генерит свой (можно и не указывать)
        /// </summary>
        [JsonProperty("id")]
        public Guid? Id;
        
        /// <summary>
        /// Внешний номер заказа
        /// </summary>
        [JsonProperty("externalNumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ExternalNumber;
        
        /// <summary>
        /// Список ID столов, за которые нужно посадить гостей
        /// </summary>
        [JsonProperty("tableIds")]
        public List<Guid> TableIds;
        
        /// <summary>
        /// Дата, к которой нужно закрыть заказ, опциональный
        /// </summary>
        [JsonProperty("completeBefore", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CompleteBefore;
        
        /// <summary>
        /// Данные клиента (если этот участник будет известен системе, то будут применены бонусные программы и скидки
        /// привязанные к нему, в противном случае - будет создан новый клиент
        /// </summary>
        [JsonProperty("customer")]
        public Customer Customer;
        
        /// <summary>
        /// Телефон
        /// </summary>
        [JsonProperty("phone", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Phone;
        
        /// <summary>
        /// Добавочный номер телефона
        /// </summary>
        [JsonProperty("phoneExtension", DefaultValueHandling = DefaultValueHandling.Ignore)] 
        public string PhoneExtension;
        
        /// <summary>
        /// Кол-во гостей за столиком
        /// </summary>
        [JsonProperty("guests")]
        public Guests Guests;
        
        /// <summary>
        /// Название заказа (его выводит оповещение)
        /// </summary>
        [JsonProperty("tabName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TabName;

        /// <summary>
        /// внешний идентификатор
        /// </summary>
        [JsonProperty("menuId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MenuId;
        
        /// <summary>
        /// Позиции в заказе
        /// </summary>
        [JsonProperty("items")]
        public List<Item> Items;
        
        /// <summary>
        /// Комбо-блюда
        /// </summary>
        [JsonProperty("combos")]
        public List<Combo> Combos;
        
        /// <summary>
        /// Информацию о способах оплаты в заказе
        /// </summary>
        [JsonProperty("payments")]
        public List<Payment> Payments;
        
        /// <summary>
        /// Чаевые
        /// </summary>
        [JsonProperty("tips")]
        public List<Tip> Tips;
        
        /// <summary>
        /// Ключ ресторана, передается из внешнего меню, для проверки подлинности ресторана
        /// </summary>
        [JsonProperty("sourceKey", DefaultValueHandling = DefaultValueHandling.Ignore )]
        public string SourceKey;
        
        /// <summary>
        /// Информация о скидках и акциях в заказе, примененных к нему
        /// </summary>
        [JsonProperty("discountsInfo")]
        public DiscountsInfo DiscountsInfo;

        /// <summary>
        /// Информация о лояльности
        /// </summary>
        [JsonProperty("loyaltyInfo")]
        public LoyaltyInfo LoyaltyInfo;
        
        /// <summary>
        /// Тип заказа
        /// </summary>
        [JsonProperty("orderTypeId")]
        public Guid? OrderTypeId;
        
        /// <summary>
        /// Тип доставки/самовывоза
        /// </summary>
        [JsonProperty("orderServiceType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string OrderServiceType;
        
        /// <summary>
        /// Информация для чека
        /// </summary>
        [JsonProperty("chequeAdditionalInfo")]
        public ChequeAdditionalInfo ChequeAdditionalInfo;

        /// <summary>
        /// Внешние данные, не используется
        /// </summary>
        [JsonProperty("externalData")]
        public List<ExternalData> ExternalData;

        /// <summary>
        /// Комментарии
        /// </summary>
        [JsonProperty("comment", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Comment;

        /// <summary>
        /// Адрес и координаты доставки
        /// </summary>
        [JsonProperty("deliveryPoint")]
        public DeliveryPoint DeliveryPoint { get; set; }

        /// <summary>
        /// Источник рекламы (Id), не используется
        /// </summary>
        [JsonProperty("marketingSourceId")]
        public Guid? MarketingSourceId { get; set; }

        /// <summary>
        /// Id оператора-назинчи
        /// </summary>
        [JsonProperty("operatorId")]
        public Guid? OperatorId { get; set; }
        
        /// <summary>
        /// Время доставки
        /// </summary>
        [JsonProperty("deliveryDuration")]
        public int? DeliveryDuration { get; set; }

        /// <summary>
        /// Зона доставки, не используется
        /// </summary>
        [JsonProperty("deliveryZone", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DeliveryZone { get; set; }

        /// <summary>
        /// Id категории цен, может быть равно null, не используется
        /// </summary>
        [JsonProperty("priceCategoryId")]
        public string PriceCategoryId { get; set; }
    }
}
