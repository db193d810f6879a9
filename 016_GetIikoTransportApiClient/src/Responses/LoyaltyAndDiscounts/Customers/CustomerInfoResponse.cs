using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Get.IikoTransportApiClient.DTOs.Response.LoyaltyAndDiscounts.Customers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers
{
    // Класс ответа на запрос получения информации о покупателе
    // Используем аттрибут, чтобы не возвращать поля, которые были null
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CustomerInfoResponse
    {
        [JsonProperty("id")]
        public Guid Id { get; set; } // Id покупателя

        [JsonProperty("referrerId")]
        public Guid? ReferrerId { get; set; } // Id рекомендателя, если пустой, значит его нет

        [JsonProperty("name")]
        public string Name { get; set; } // Имя

        [JsonProperty("surname")]
        public string Surname { get; set; } // Фамилия

        [JsonProperty("middleName")]
        public string MiddleName { get; set; } // Отчество

        [JsonProperty("comment")]
        public string Comment { get; set; } // Комментарий

        [JsonProperty("phone")]
        public string Phone { get; set; } // Номер телефона

        [JsonProperty("cultureName")]
        public string CultureName { get; set; } // Название культуры

        [JsonProperty("birthday")]
        public string Birthday { get; set; } // Дата рождения в формате уууу-MM-dd

        [JsonProperty("email")]
        public string Email { get; set; } // Email

        [JsonProperty("sex")]
        public int? Sex { get; set; } // Пол (0 - Неизвестно, 1 - Мужской, 2 - Женский)

        [JsonProperty("consentStatus")]
        public int? ConsentStatus { get; set; } // Статус согласия на маркетинговую рассылку (0 - Unknown, 1 - Неизвестно, 2 - Согласен, 3 - Не согласен, 4 - Согласен по SMS)
        
        [JsonProperty("anonymized")]
        public bool? Anonymized { get; set; } // Анонимизированный (true - Да, false - Нет, null - Неизвестно)
        
        [JsonProperty("cards")]
        public List<Card> Cards { get; set; } // Список карт
        
        [JsonProperty("categories")]
        public List<object> Categories { get; set; } // Категории
        
        [JsonProperty("walletBalances")]
        public List<WalletBalance> WalletBalances { get; set; } // Баланс кошелька
        
        [JsonProperty("userData")]
        public object UserData { get; set; } // Данные пользователя, заполненные через виджет "Карта лояльности"
        
        [JsonProperty("shouldReceivePromoActionsInfo")]
        public bool? ShouldReceivePromoActionsInfo { get; set; } // Согласия на получение информации о рекламных акциях
        
        [JsonProperty("shouldReceiveLoyaltyInfo")]
        public bool? ShouldReceiveLoyaltyInfo { get; set; } // Согласия на получение информации об изменениях на бонусном счете
        
        [JsonProperty("shouldReceiveOrderStatusInfo")]
        public bool? ShouldReceiveOrderStatusInfo { get; set; } // Согласия на получение информации о статусе заказа
        
        [JsonProperty("personalDataConsentFrom")]
        public object PersonalDataConsentFrom { get; set; } // Дата начала согласия на обработку персональных данных в формате yyyy-MM-ddThh:mm:ss.ssssssZ, например 2024-12-01T00:00:00.0000000
        
        [JsonProperty("personalDataConsentTo")]
        public object PersonalDataConsentTo { get; set; } // Дата окончания согласия на обработку персональных данных в формате yyyy-MM-ddThh:mm:ss.ssssssZ, например 2024-12-31T23:59:59.9990000
        
        [JsonProperty("personalDataProcessingFrom")]
        public object PersonalDataProcessingFrom { get; set; } // Дата начала обработки персональных данных в формате yyyy-MM-ddThh:mm:ss.ssssssZ, например 2024-12-01T00:00:00.0000000
        
        [JsonProperty("personalDataProcessingTo")]
        public object PersonalDataProcessingTo { get; set; } // Дата окончания обработки персональных данных в формате yyyy-MM-ddThh:mm:ss.ssssssZ, например 2024-12-31T23:59:59.9990000
        
        [JsonProperty("isDeleted")]
        public bool? IsDeleted { get; set; } // Покупатель удалён (true - да, false - нет)

        /// <summary>
        /// Parameterless constructor used for deserialization.
        /// </summary>
        public CustomerInfoResponse()
        {
        }

        /// <summary>
        /// Sets only the Id, so serialization writes just "id"; the explicit nulls match the
        /// defaults.
        /// </summary>
        public CustomerInfoResponse(Guid customerId)
        {
            Id = customerId;
            Phone = null;
            ReferrerId = null;
            Name = null;
            Surname = null;
            MiddleName = null;
            Comment = null;
            Phone = null;
            CultureName = null;
            Birthday = null;
            Email = null;
            Sex = null;
            ConsentStatus = null;
            Anonymized = null;
            Cards = null;
            Categories = null;
            WalletBalances = null;
            UserData = null;
            ShouldReceivePromoActionsInfo = null;
            ShouldReceiveLoyaltyInfo = null;
            ShouldReceiveOrderStatusInfo = null;
            PersonalDataConsentFrom = null;
            PersonalDataConsentTo = null;
            PersonalDataProcessingFrom = null;
            PersonalDataProcessingTo = null;
            IsDeleted = null;
        }

        /// <summary>
        /// Sets the Id and phone only; every other member is left null and so is skipped on
        /// serialization.
        /// </summary>
        public CustomerInfoResponse(Guid customerId, string phone)
        {
            Id = customerId;
            Phone = phone;
            ReferrerId = null;
            Name = null;
            Surname = null;
            MiddleName = null;
            Comment = null;
            CultureName = null;
            Birthday = null;
            Email = null;
            Sex = null;
            ConsentStatus = null;
            Anonymized = null;
            Cards = null;
            Categories = null;
            WalletBalances = null;
            UserData = null;
            ShouldReceivePromoActionsInfo = null;
            ShouldReceiveLoyaltyInfo = null;
            ShouldReceiveOrderStatusInfo = null;
            PersonalDataConsentFrom = null;
            PersonalDataConsentTo = null;
            PersonalDataProcessingFrom = null;
            PersonalDataProcessingTo = null;
            IsDeleted = null;
        }
    }
}
