namespace Get.Component.JsonConfig.Abstractions;

/// <summary>
/// Provides an abstraction for logging operations within the configuration service.
/// Allows integration with custom logging frameworks (e.g., NLog, Serilog, log4net) via implementation.
/// </summary>
public interface IConfigLogger
{
    /// <summary>
    /// Logs an informational message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    void Info(string message);

    /// <summary>
    /// Logs a warning message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    void Warn(string message);

    /// <summary>
    /// Logs an error message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    void Error(string message);

    /// <summary>
    /// Logs an error message along with an exception.
    /// </summary>
    /// <param name="message">A description of the error.</param>
    /// <param name="exception">The exception object associated with the error.</param>
    void Error(string message, Exception exception);
}
