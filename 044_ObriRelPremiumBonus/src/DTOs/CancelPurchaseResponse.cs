/*
 * Reply of cancel-purchase; it carries only the base Response fields.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    internal class CancelPurchaseResponse : Response
    {
    }
}
