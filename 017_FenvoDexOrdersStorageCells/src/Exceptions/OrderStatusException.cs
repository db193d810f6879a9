/*
 * Plain Exception subclass with an empty constructor and a message-forwarding one.
 */
using System;

namespace FenvoDex.OrdersStorageCells.Exceptions;

internal class OrderStatusException : Exception
{
    public OrderStatusException()
    {
    }

    public OrderStatusException(string message)
        : base(message)
    {
    }
}
