/*
 * Registers a fixed set of four sbp operations: hold auth, hold payment, order changed and cancel
 * payment. Each one's name and handler come from an SbpExternalOperations instance.
 */
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;

namespace Get.Component.KioskExternalOperations.Models.Sbp
{
    public class BrirariaSbpPlugin : BrirariaRecipient
    {
        /// <summary>
        /// The plugin type string is the Sbp enum member name, which is sent back in every response
        /// this recipient builds.
        /// </summary>
        internal BrirariaSbpPlugin(string brirariaName)
            : base(brirariaName, $"{ExternalServicePluginType.Sbp}")
        {
        }

        /// <summary>
        /// The type arguments are written out here, so no reflection is needed. Each tuple's Item1
        /// is the registered operation name and Item2 is the handler.
        /// </summary>
        internal void RegisterAllExternalOperations(SbpExternalOperations externalOperations)
        {
            RegisterExternalOperations<SbpHoldAuthRequest, SbpHoldAuthResponse>(externalOperations.HoldAuthOperation.Item1, externalOperations.HoldAuthOperation.Item2);
            RegisterExternalOperations<SbpHoldPaymentRequest, SbpHoldPaymentResponse>(externalOperations.HoldPaymentOperation.Item1, externalOperations.HoldPaymentOperation.Item2);
            RegisterExternalOperations<SbpOrderChangedRequest, SbpOrderChangedResponse>(externalOperations.OrderChangedOperation.Item1, externalOperations.OrderChangedOperation.Item2);
            RegisterExternalOperations<SbpCancelPaymentRequest, SbpCancelPaymentResponse>(externalOperations.CancelPaymentOperation.Item1, externalOperations.CancelPaymentOperation.Item2);
        }
    }
}
