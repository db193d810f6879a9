/*
 * Four payment categories; Cash is 0, the enum's default value.
 */
namespace SymeVo.Plugin.Talbetia.Server.Models
{
    public enum PaymentType
    {
        Cash,
        NonCash,
        Prerpay,
        Other,
    }
}
