/*
 * Exception type that carries only an optional message and no other data.
 */
using System;

namespace SymeVo.Sydafen.Exceptions;

internal class AddPayOrDiscountException : Exception
{
    public AddPayOrDiscountException()
    {
    }

    public AddPayOrDiscountException(string message) : base(message)
    {
    }
}
