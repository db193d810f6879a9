// The plugin's string resources; no .resx or Designer file holds them, so their texts are written here.
namespace FenvoDex.OrdersStorageCells.Properties
{
    /// <summary>
    /// Every member returns a fixed Russian text. Each member whose name contains With is a
    /// composite format string whose placeholders follow the order of the words after With; the
    /// others have no placeholders.
    /// </summary>
    internal class Resources
    {
        internal static string PluginName => "FenvoDex.OrdersStorageCells";
        internal static string ShortPluginName => "OrdersStorageCells";
        internal static string PluginStartedWithName => "Плагин {0} запущен.";
        internal static string PluginStartFailedWithNameAndReason => "Не удалось запустить плагин {0}. Причина: {1}";
        /// <summary>
        /// {0} is the cell number and {1} the cabinet number.
        /// </summary>
        internal static string CellInfoWithCellAndCabinetNumbers => "Ячейка № {0}, шкаф № {1}";
        internal static string FailedWritingDataCellWithOrderNumId => "Не удалось записать ячейку в заказ № {0} ({1}).";
        internal static string AppliedDefaultSettingForSomeParams => "Для некоторых параметров применены значения по умолчанию.";
        internal static string CabinetNumberBeLessThanOrEqualZero => "Номер шкафа должен быть больше нуля.";
        internal static string CellIndexesCantBeLessThanZero => "Номера ячеек должны быть больше нуля.";
        internal static string CellEndIndexCantBeLessStartIndex => "Номер последней ячейки не может быть меньше номера первой.";
        internal static string TimePackingCantBeLessThanMinute => "Время выдачи заказа не может быть меньше минуты.";
        internal static string TimeOderCookingCantBeLessThanMinute => "Время приготовления заказа не может быть меньше минуты.";
        internal static string KioskOrdersOriginNameCantBeNullOrEmpty => "Не задан источник заказов киоска.";
        /// <summary>
        /// {0} is the configured origin name and {1} its current length; the limit of 20 appears
        /// only as text in the message.
        /// </summary>
        internal static string MaxStringLengthExceededForOriginNameWithValueAndCurrentLength => "Источник заказов киоска \"{0}\" длиннее 20 символов ({1}).";
        internal static string ExternalDataKeyCantBeNullOrEmpty => "Не задан ключ внешних данных заказа.";
        internal static string ConfigSettingsSuccessullyUpdated => "Настройки плагина обновлены.";
        /// <summary>
        /// {0} takes the reason for the failed update.
        /// </summary>
        internal static string ErrorUpdateSettingsWithReason => "Не удалось обновить настройки. Причина: {0}";
    }
}
