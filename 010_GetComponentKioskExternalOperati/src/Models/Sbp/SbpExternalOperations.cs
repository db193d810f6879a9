/*
 * Pairs each of four operation names, inherited from ExternalOperationNames, with the matching
 * handler taken from an ISbpExternalOperationsProcessor. BrirariaSbpPlugin reads these pairs to
 * register the operations.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;

namespace Get.Component.KioskExternalOperations.Models.Sbp
{
    public class SbpExternalOperations : ExternalOperationNames
    {
        /// <summary>
        /// All four pairs are fixed at construction; the processor's handlers are read once here.
        /// </summary>
        public SbpExternalOperations(ISbpExternalOperationsProcessor sbpExternalOperationsProcessor)
        {
            HoldAuthOperation = (
                HoldAuth,
                sbpExternalOperationsProcessor.HoldAuthOperation);

            HoldPaymentOperation = (
                HoldPayment,
                sbpExternalOperationsProcessor.HoldPaymentOperation);

            OrderChangedOperation = (
                OrderChanged,
                sbpExternalOperationsProcessor.OrderChangedOperation);

            CancelPaymentOperation = (
                CancelPayment,
                sbpExternalOperationsProcessor.CancelPaymentOperation
            );
        }

        /// <summary>
        /// Item1 is the operation name and Item2 the handler; the properties are get-only, so they
        /// are set only in the constructor.
        /// </summary>
        public (string, Func<SbpHoldAuthRequest, SbpHoldAuthResponse>) HoldAuthOperation { get; }
        public (string, Func<SbpHoldPaymentRequest, SbpHoldPaymentResponse>) HoldPaymentOperation { get; }
        public (string, Func<SbpOrderChangedRequest, SbpOrderChangedResponse>) OrderChangedOperation { get; }
        public (string, Func<SbpCancelPaymentRequest, SbpCancelPaymentResponse>) CancelPaymentOperation { get; }
    }
}
