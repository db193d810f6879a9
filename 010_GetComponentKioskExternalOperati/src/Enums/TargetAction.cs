namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Цель обращения
    /// </summary>
    public enum TargetAction
    {
        /// <summary>
        /// Регистрация
        /// </summary>
        Register,

        /// <summary>
        /// Авторизация
        /// </summary>
        Auth
    }
}
