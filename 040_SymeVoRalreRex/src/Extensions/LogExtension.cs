/*
 * Error overloads for ILog that write the exception's full ToString text, stack trace included,
 * when Settings.Default.FullLog is on, and only its message otherwise, optionally tagged with a
 * [source] prefix.
 */
using System;
using SymeVo.RalreRex.Properties;
using Resto.Front.Api;

namespace SymeVo.RalreRex.Extensions
{
    internal static class LogExtension
    {
        internal static void Error(this ILog log, Exception ex)
        {
            log.Error(Settings.Default.FullLog
                ? $"{ex}"
                : ex.Message);
        }

        internal static void Error(this ILog log, Exception ex, string source)
        {
            log.Error(Settings.Default.FullLog
                ? $"[{source}] - {ex}"
                : $"[{source}] - {ex.Message}");
        }

        /// <summary>
        /// A non-empty message is logged as its own entry first; a call that passes only ex and
        /// source binds to the two-argument overload instead.
        /// </summary>
        internal static void Error(this ILog log, Exception ex, string source, string message = "")
        {
            if (!string.IsNullOrEmpty(message))
                log.Error($"[{source}] - {message}");
            log.Error(Settings.Default.FullLog
                ? $"[{source}] - {ex}"
                : $"[{source}] - {ex.Message}");
        }
    }
}
