/*
 * Pairs a new order root item stub with an optional order item id. Both values are set only by the
 * constructor and read-only afterward.
 */
using System;
using Resto.Front.Api.Editors.Stubs;

namespace ObriRel.Front.Kiosk.Socket.SubmitBasket
{
    public class CreateOrderItemResponse
    {
        public CreateOrderItemResponse(INewOrderRootItemStub newOrderRootItemStub, Guid? orderItemId)
        {
            NewOrderRootItemStub = newOrderRootItemStub;
            OrderItemId = orderItemId;
        }

        public INewOrderRootItemStub NewOrderRootItemStub { get; private set; }


        public Guid? OrderItemId { get; private set; }
    }
}
