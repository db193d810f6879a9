namespace Get.KioskData.Enums
{
    /// <summary>
    /// Тип отображения модификаторов продукта. No caller names a value, so none is listed here;
    /// the menu's value is kept as read by ModifiersDisplayTypeConverter.
    /// </summary>
    public enum ModifiersDisplayType
    {
    }
}
