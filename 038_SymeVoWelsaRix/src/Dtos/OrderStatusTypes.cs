/*
 * Lists the order states that are used in order status payloads.
 */
namespace SymeVo.WelsaRix.Dtos
{
    public enum OrderStatusTypes
    {
        Unconfirmed,
        CookingPending,
        CookingStarted,
        CookingCompleted,
        OrderSubmitted,
        Deleted
    }
}
