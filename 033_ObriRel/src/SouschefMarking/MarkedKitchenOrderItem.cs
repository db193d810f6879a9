/*
 * Pairs an item's marking state with the kitchen processing status it had when that state was
 * recorded; both are settable, so the cache can update an entry in place.
 */
namespace ObriRel.SouschefMarking
{
    public class MarkedKitchenOrderItem
    {
        public MarkedKitchenOrderItem(MarkedOrderItemState markedOrderItemState, Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus kitchenOrderItemProcessingStatus)
        {
            MarkedOrderItemState = markedOrderItemState;
            KitchenOrderItemProcessingStatus = kitchenOrderItemProcessingStatus;
        }

        public MarkedOrderItemState MarkedOrderItemState { get; set; }
        public Resto.Front.Api.Data.Kitchen.KitchenOrderItemProcessingStatus KitchenOrderItemProcessingStatus { get; set; }
    }
}
