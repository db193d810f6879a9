using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Данные клиента (можно указывать любое из данных полей, если какого-то поля не хватает, то можно его вообще не указывать в данной структуре)
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// Id клиента
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Id;
        
        /// <summary>
        /// Имя
        /// </summary>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name;
        
        /// <summary>
        /// Фамилия
        /// </summary>
        [JsonProperty("surname", NullValueHandling = NullValueHandling.Ignore)]
        public string Surname;

        /// <summary>
        /// Комментарии
        /// </summary>
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment;
        
        /// <summary>
        /// Дата рождения
        /// </summary>
        [JsonProperty("birthdate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Birthdate;

        /// <summary>
        /// Емэйл
        /// </summary>
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email;
        
        /// <summary>
        /// Получать уведомления о статусе заказа
        /// </summary>
        [JsonProperty("shouldReceiveOrderStatusNotifications", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShouldReceiveOrderStatusNotifications;
        
        /// <summary>
        /// Пол
        /// </summary>
        [JsonProperty("gender", NullValueHandling = NullValueHandling.Ignore)]
        public string Gender;
        
        /// <summary>
        /// Тип (Регулярный, Корпаротивный)
        /// </summary>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type;
    }
}
