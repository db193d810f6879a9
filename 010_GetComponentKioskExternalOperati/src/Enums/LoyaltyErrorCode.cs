namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Codes are grouped in hundreds: 2000 to 2099 for invalid requests, 2100 to 2199 for
    /// registration, 2200 to 2299 for identify and validate, and 2300 to 2399 for verification.
    /// </summary>
    public enum LoyaltyErrorCode 
    { 
        // 2000 - 2099: invalid request
        /// <summary>
        /// Неверный указан идентификатор провайдера для данного плагина
        /// invalidLoyaltyProvider
        /// </summary>
        InvalidLoyaltyProvider = 2001,
        /// <summary>
        /// Идентификатор не распознан или не поддерживается для данного действия
        /// invalidIdentifierType
        /// </summary>
        InvalidIdentifierType = 2011,
        /// <summary>
        /// Неверные данные в поле identifier
        /// invalidIdentifier
        /// </summary>
        InvalidIdentifier = 2012,
        /// <summary>
        /// Неверное значение поля targetAction
        /// invalidTargetAction
        /// </summary>
        InvalidTargetAction = 2013,
        /// <summary>
        /// Данный тип идентификатора не поддерживается для указанного действия
        /// identifierTypeNotSupportedForAction
        /// </summary>
        IdentifierTypeNotSupportedForAction = 2014,
        /// <summary>
        /// Ошибка плагина, например некорректный ответ с плагина
        /// pluginSystemError
        /// </summary>
        PluginSystemError = 2041,
        /// <summary>
        /// Ошибка внешней системы, например ошибка связи с REST-сервисом
        /// externalSystemError
        /// </summary>
        ExternalSystemError = 2051,
        // 2100 - 2199: Registration errors
        /// <summary>
        /// Пользователь уже зарегистрирован
        /// userAlreadyRegistered
        /// </summary>
        UserAlreadyRegistered = 2101,
        /// <summary>
        /// В запросе не указаны необходимые поля
        /// requiredInfoFieldsMissing
        /// </summary>
        RequiredInfoFieldsMissing = 2111,
        /// <summary>
        /// Ошибка плагина при регистрации
        /// pluginRegistrationError
        /// </summary>
        PluginRegistrationError = 2141,
        /// <summary>
        /// Ошибка внешней системы при регистрации (например ошибка от REST-сервиса)
        /// externalRegistrationError
        /// </summary>
        ExternalRegistrationError = 2151,
        // 2200 - 2299: IDENTIFY and VALIDATE errors
        /// <summary>
        /// Пользователь не найден
        /// userNotFound
        /// </summary>
        UserNotFound = 2201,
        /// <summary>
        /// Требуется доп. провекра пользователя
        /// verificationRequired
        /// </summary>
        VerificationRequired = 2211,
        /// <summary>
        /// Верификация по СМС для гостя невозможна, т.к. у пользователя не указан номер телефона
        /// guestWithoutPhoneVerificationRequired
        /// </summary>
        GuestWithoutPhoneVerificationRequired = 2221,
        /// <summary>
        /// У гостя отсутствует номер телефона, и он запросил регистрацию
        /// guestWithoutPhone
        /// </summary>
        GuestWithoutPhone = 2222,
        /// <summary>
        /// Ошибка плагина при авторизации
        /// pluginAuthorizationError
        /// </summary>
        PluginAuthorizationError = 2241,
        /// <summary>
        /// Ошибка внешней системы при авторизации (например ошибка от REST-сервиса)
        /// externalAuthorizationError
        /// </summary>
        ExternalAuthorizationError = 2251,
        // 2300 - 2399: Verification errors
        /// <summary>
        /// Код подтверждения не был отправлен
        /// codeSendingFailed
        /// </summary>
        CodeSendingFailed = 2301,
        /// <summary>
        /// Код подтверждения неверный
        /// invalidConfirmationationCode
        /// </summary>
        InvalidConfirmationationCode = 2302,
        /// <summary>
        /// Ошибка плагина при верификации
        /// pluginVerificationError
        /// </summary>
        PluginVerificationError = 2341,
        /// <summary>
        /// Ошибка внешней системы при верификации (например ошибка от REST-сервиса)
        /// externalVerificationError
        /// </summary>
        ExternalVerificationError = 2351
    }
}
