namespace Get.KioskData.Enums
{
    /// <summary>
    /// Why a scanned barcode gives no dish: the error code the kiosk receives
    /// </summary>
    public enum BarcodeType
    {
        Undefined = 0,
        DatamatrixNotScanned = 1,
        NotValidatedByMdLp = 2
    }
}
