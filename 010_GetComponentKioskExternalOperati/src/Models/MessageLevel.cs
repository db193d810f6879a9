namespace Get.Component.KioskExternalOperations.Models
{
    /// <summary>
    /// Уровень важности сообщения
    /// </summary>
    public enum MessageLevel
    {
        /// <summary>
        /// Информация
        /// </summary>
        Information = 0,

        /// <summary>
        /// Предупреждение
        /// </summary>
        Warning,

        /// <summary>
        /// Ошибка
        /// </summary>
        Error
    }
}
