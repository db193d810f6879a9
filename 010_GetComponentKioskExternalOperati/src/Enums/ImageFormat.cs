/*
 * Names an image encoding, either JPEG or PNG.
 */
namespace Get.Component.KioskExternalOperations.Enums
{
    public enum ImageFormat
    {
        Jpeg,
        Png
    }
}
