/*
 * Logging contract with Info, Warn and Error levels, each in plain-message and format-string
 * overloads; Error also accepts an exception.
 */
using System;

namespace ObriRel.SouschefMarking
{
    public interface ILogSousChefMarkingPlugin
    {
        void Info(string message);
        void InfoFormat(string format, object arg);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        /// <summary>
        /// The params overload covers format strings that need more than three arguments.
        /// </summary>
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, object arg);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        /// <summary>
        /// Pairs a message with the exception that caused it.
        /// </summary>
        void Error(string message, Exception exception);
        void ErrorFormat(string format, object arg);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(string format, params object[] args);
    }
}
