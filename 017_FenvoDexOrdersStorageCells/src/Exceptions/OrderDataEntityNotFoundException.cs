/*
 * Plain Exception subclass; one constructor takes nothing, the other forwards a message.
 */
using System;

namespace FenvoDex.OrdersStorageCells.Exceptions;

internal class OrderDataEntityNotFoundException : Exception
{
    public OrderDataEntityNotFoundException()
    {
    }

    public OrderDataEntityNotFoundException(string message) 
        : base(message)
    {
    }
}
