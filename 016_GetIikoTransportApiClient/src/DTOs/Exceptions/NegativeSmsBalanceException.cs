/*
 * Exception holding just a message, which is passed unchanged to the base Exception.
 */
using System;

namespace Get.IikoTransportApiClient.DTOs.Exceptions;

public class NegativeSmsBalanceException : Exception
{
    public NegativeSmsBalanceException(string message) : base(message)
    {
    }
}
