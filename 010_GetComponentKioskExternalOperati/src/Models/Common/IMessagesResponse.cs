/*
 * Shared shape for response models that carry a settable list of Message entries.
 */
using System.Collections.Generic;

namespace Get.Component.KioskExternalOperations.Models.Common
{
    public interface IMessagesResponse
    {
        List<Message> Messages { get; set; }
    }
}
