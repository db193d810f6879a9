namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Тип дополнительной информации: результат операции или информация
    /// </summary>
    public enum AdditionalInfoType
    {
        Received,
        Info
    }

    /// <summary>
    /// Вид данных дополнительной информации
    /// </summary>
    public enum AdditionalInfoDataType
    {
        Text,
        PlainText
    }
}
