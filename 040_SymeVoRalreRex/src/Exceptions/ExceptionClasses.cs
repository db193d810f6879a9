/*
 * Four exception types, each with a parameterless constructor and a message constructor that
 * forward to Exception. They add no members, so a catch block can tell them apart only by type.
 */
using System;

namespace SymeVo.RalreRex.Exceptions
{
    internal class ApiClientException : Exception
    {
        public ApiClientException() : base() { }
        public ApiClientException(string message) : base(message) { }
    }
    internal class AssemblyChartCreateException : Exception
    {
        public AssemblyChartCreateException() : base() { }
        public AssemblyChartCreateException(string message) : base(message) { }
    }
    internal class ConfigSettingsException : Exception
    {
        public ConfigSettingsException() : base() { }
        public ConfigSettingsException(string message) : base(message) { }
    }
    internal class PrintSettingsException : Exception
    {
        public PrintSettingsException() : base() { }
        public PrintSettingsException(string message) : base(message) { }
    }
}
