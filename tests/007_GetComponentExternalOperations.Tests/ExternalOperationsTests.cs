/*
 * Round-trips external operation envelopes through ConvertToByteArray and ConvertByteArrayToType.
 * It checks that a request's parameters and correlation id survive, and so do a success's value
 * and service type and a failure's error code and message.
 */
using System;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Xunit;

public class ExternalOperationsTests
{
    [Fact]
    public void RequestAndResponseEnvelopesRoundTrip()
    {
        var request = new ExternalOperationRequest<string>("order-1");
        // The request's constructor sets the correlation id; the reread id must match it and must
        // not be Guid.Empty.
        var readRequest = request.ConvertToByteArray().ConvertByteArrayToType<ExternalOperationRequest<string>>();
        Assert.Equal("order-1", readRequest.Params);
        Assert.Equal(request.CorrelationId, readRequest.CorrelationId);
        Assert.NotEqual(Guid.Empty, readRequest.CorrelationId);

        var ok = ExternalOperationResponse<int>.Success(42, "kiosk").ConvertToByteArray()
            .ConvertByteArrayToType<ExternalOperationResponse<int>>();
        Assert.True(ok.IsSuccess);
        Assert.Equal(42, ok.Value);
        Assert.Equal("kiosk", ok.ServiceType);
    }

    [Fact]
    public void FailureResponseKeepsErrorCodeAndMessage()
    {
        var error = new ExternalOperationException(ExternalOperationResult.FunctionalParameterError, "Incorrect param \"orderId\".");
        var failure = ExternalOperationResponse<int>.Failure(error, "sbp").ConvertToByteArray()
            .ConvertByteArrayToType<ExternalOperationResponse<int>>();
        Assert.False(failure.IsSuccess);
        // FunctionalParameterError is expected to come out as code 2041, while a code passed
        // directly, such as 2051 below, is kept as given.
        Assert.Equal((short)2041, failure.Error.Code);
        Assert.Equal("Incorrect param \"orderId\".", failure.Error.Message);
        Assert.Equal((short)2051, new ExternalOperationException(errorCode: 2051, message: "x").Code);
    }
}
