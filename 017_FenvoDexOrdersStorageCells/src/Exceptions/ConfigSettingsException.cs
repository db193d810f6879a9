/*
 * Plain Exception subclass offering an empty constructor and one that passes a message.
 */
using System;

namespace FenvoDex.OrdersStorageCells.Exceptions;

internal class ConfigSettingsException : Exception
{
    public ConfigSettingsException()
    {
    }

    public ConfigSettingsException(string message)
        : base(message)
    {
    }
}
