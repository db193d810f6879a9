namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Режим работы СРП
    /// </summary>
    public enum WorkingState
    {
        Normal,
        Preorder
    }
}
