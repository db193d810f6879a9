namespace Get.KioskData.Enums
{
    /// <summary>
    /// Источник данных о разливном пиве
    /// </summary>
    public enum DraftBeerSourceType
    {
        Iiko,
        DraftBeerScanner
    }
}
