/*
 * Adds no fields, so only the inherited Response status keys are read.
 */
namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    internal class PurchaseConfirmResponse : Response
    {
    }
}
