/*
 * Plain data holder pairing two Guid identifiers with two boolean flags, with no behavior.
 */
using System;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    class KisokGifts
    {

        public Guid ItemId { get; set; }
        public Guid ProductId { get; set; }
        public bool IsSendedToKiosk { get; set; }
        public bool IsDeleted { get; set; }


    }
}
