using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Описывает типы данных, задаваемых через поле формата
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(DataType.Unknown)]
    public enum DataType
    {
        /// <summary>
        /// Неизвестный
        /// </summary>
        Unknown,
        /// <summary>
        /// Текстойвый
        /// </summary>
        Text,
        /// <summary>
        /// EAN13
        /// </summary>
        Ean13,
        /// <summary>
        /// QR
        /// </summary>
        Qr,
    }

    /// <summary>
    /// Описывает режим закрытие заказа в кафе и связанные с этим очереди.
    /// </summary>
    public enum CloseOrderMode
    {
        /// <summary>
        /// Закрытия заказа не происходит ни по какой из очередей
        /// </summary>
        None,
        /// <summary>
        /// Закрытие заказов по очередям
        /// </summary>
        OnlyDelivery,
        /// <summary>
        /// Заказы закрываются по очередям Общепит и Производство
        /// </summary>
        OnlyCommon,
        /// <summary>
        /// По всем очередям
        /// </summary>
        All,
        /// <summary>
        /// Заказ не закрывается, печатается пречек (предоплата правится на кассе)
        /// </summary>
        PrintTicket,
    }
    /// <summary>
    /// Описывает состояние сессии в кассе(открытая, закрытая)
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CafeSessionState
    {
        /// <summary>
        /// Неизвестно
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Открыта
        /// </summary>
        Open = 1,
        /// <summary>
        /// Закрыта
        /// </summary>
        Closed = 2
    }

    /// <summary>
    /// Описывает месяц в отношении к которому нужно сделать определение четности
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(MonthType.Unknown)]
    public enum MonthType
    {
        /// <summary>
        /// Неизвестный
        /// </summary>
        Unknown,
        /// <summary>
        /// Четный
        /// </summary>
        Even,
        /// <summary>
        /// Нечетный
        /// </summary>
        Odd,
        /// <summary>
        /// Любой
        /// </summary>
        Any,
    }

    /// <summary>
    /// Задание типа определения кода маркировки, который используется для проверки ввода
    /// </summary>
    public enum MarkingProductTypes
    {
        /// <summary>
        /// Бутылочное пиво
        /// </summary>
        BottleBeer,
        /// <summary>
        /// Пиво розлив
        /// </summary>
        DraftBeer,
        /// <summary>
        /// Вода
        /// </summary>
        Water,
    }

    /// <summary>
    /// Задает тип сочетания одной или нескольких функциональных надстроек
    /// </summary>
    public enum CreatedComboType
    {
        /// <summary>
        /// По бизнес-логике
        /// </summary>
        BizLogic,
        /// <summary>
        /// Аналогично базовой версии изделия LanviLor, но без поддержки функционала Triggers
        /// </summary>
        LanviLorLogic,
        /// <summary>
        /// Аналогично базовой версии изделия LanviLor, в том числе с поддержкой функционала Triggers
        /// </summary>
        LanviLorWithTriggersLogic
    }

    /// <summary>
    /// Описывает типы идентификаторов карт лояльности
    /// </summary>
    public enum IdentifierTypes
    {
        /// <summary>
        /// Номер карты
        /// </summary>
        CARD = 1,
        /// <summary>
        /// Телефонный номер
        /// </summary>
        PHONE = 2
    }

    /// <summary>
    /// Тип провайдера карт лояльности
    /// </summary>
    public enum LoyaltyProviderType
    {
        /// <summary>
        /// Не задан
        /// </summary>
        None,
        /// <summary>
        /// Формат карты для iiko Card
        /// </summary>
        IikoCard,
        /// <summary>
        /// Формат карты SyveTor
        /// </summary>
        SyveTor,
        /// <summary>
        /// Формат карты PremiumBonus
        /// </summary>
        PremiumBonus,
        /// <summary>
        /// Fidelity
        /// </summary>
        Fidelity
    }

    /// <summary>
    /// Описывает способ добавления локатора
    /// </summary>
    public enum LocatorAddingType
    {
        /// <summary>
        /// Локатор не используется
        /// </summary>
        None,
        /// <summary>
        /// Добавляется к внешнему номеру товара
        /// </summary>
        ToExternalNumber,
        /// <summary>
        /// Добавляется к комментарию каждой позиции
        /// </summary>
        ToAllItemsComment,
        /// <summary>
        /// Добавляется к комментарию первой позиции в чеке
        /// </summary>
        ToFirstItemComment,
        /// <summary>
        /// Добавляется к внешнему номеру товара и к комментарию каждой позиции
        /// </summary>
        ToExternalNumberAndToAllItemsComment,
        /// <summary>
        /// Добавляется к внешнему номеру товара и к комментарию первой позиции
        /// </summary>
        ToExternalNumberAndToFirstItemComment
    }
}
