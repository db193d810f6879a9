/*
 * Chooses which processor interface the operations client scans for and registers.
 */
namespace Get.Component.KioskExternalOperations.Enums
{
    public enum ExternalServicePluginType
    {
        Loyalty,
        Sbp,
        Common
    }
}
