/*
 * Exception type that carries only a message and adds no other data.
 */
using System;

namespace Get.IikoTransportApiClient.DTOs.Exceptions;

public class IdentifyGuestExceptions : Exception
{
    public IdentifyGuestExceptions(string message) : base(message)
    {
    }
}
