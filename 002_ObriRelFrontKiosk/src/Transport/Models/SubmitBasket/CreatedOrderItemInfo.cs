/*
 * Pairs a stub for a newly created order entity with the kiosk item id it came from, which may be
 * null.
 */
using System;
using Resto.Front.Api.Editors.Stubs;

namespace ObriRel.Front.Kiosk.Transport.Models.SubmitBasket
{
    public class CreatedOrderItemInfo
    {
        public CreatedOrderItemInfo(INewEntityStub newEntityStub, Guid? kioskItemId)
        {
            NewEntityStub = newEntityStub;
            KioskItemId = kioskItemId;
        }

        public INewEntityStub NewEntityStub { get; private set; }

        public Guid? KioskItemId { get; private set; }
    }
}
