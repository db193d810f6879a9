namespace Get.KioskData.Enums
{
    /// <summary>
    /// Способ добавления модификаторов группы
    /// </summary>
    public enum GroupModifierAddingType
    {
        Append
    }

    /// <summary>
    /// Способ отображения группы модификаторов
    /// </summary>
    public enum GroupModifierVisualType
    {
        Traditional
    }
}
