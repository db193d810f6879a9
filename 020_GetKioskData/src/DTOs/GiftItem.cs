/*
 * Gift line that links an item id to a product, with sent and deleted flags.
 */
using System;

namespace Get.KioskData.DTOs
{
    public class GiftItem
    {
        public Guid ItemId {get; set; }
        public Guid ProductId {get; set; }
        public bool IsSendedToKiosk { get; set; }
        
        public bool IsDeleted { get; set; }
    }
}
