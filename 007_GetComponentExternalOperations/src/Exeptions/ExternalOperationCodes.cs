namespace Get.Component.ExternalOperations.Exeptions
{
    // Error codes callers pass as ExternalOperationException.Code. The numbers are the ones the
    // other plugins throw as literals for the same cases (the kiosk's loyalty error groups):
    // 2041 plugin error / bad argument, 2051 external system error, 2151 external registration error.

    public enum ExternalOperationResult : short
    {
        FunctionalParameterError = 2041,
        AccessDenied = 2051,
        OperationFailed = 2051,
    }

    public enum ExternalOperationErrorCode : short
    {
        IncorrectRequestArgument = 2041,
        OrderExternalOperationCustomError = 2041,
        PaymentError = 2051,
        PaymentExternalOperationCustomError = 2051,
        CreateClientOperationFailed = 2151,
    }

    public enum ExternalOperationExceptionCode : short
    {
        InternalError = 2041,
    }

    public enum OrderExternalDataStatus : short
    {
        OrderDontContainsExtData = 2041,
    }
}
