/*
 * Plain Exception subclass with a parameterless constructor and a message constructor.
 */
using System;

namespace FenvoDex.OrdersStorageCells.Exceptions;

internal class ExternalDataException : Exception
{
    public ExternalDataException()
    {
    }

    public ExternalDataException(string message)
        : base(message)
    {
    }
}
