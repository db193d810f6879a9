/*
 * Declares two modes, PerItem and PerOrder; PerItem is the default value.
 */
namespace ObriRel.AutoAddingServiceCharge.Enums
{
    public enum ServiceChargeMode
    {
        PerItem,
        PerOrder
    }
}
