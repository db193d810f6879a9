/*
 * The image and offer-selection operations of the loyalty interface are both marked
 * MethodNotImplemented and throw NotSupportedException if called, so this plugin supplies no
 * images or offers to the kiosk.
 */
using System;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
        [MethodNotImplemented(null)]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)
        {
            throw new NotSupportedException();
        }

        [MethodNotImplemented(null)]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest)
        {
            throw new NotSupportedException();
        }
    }
}
