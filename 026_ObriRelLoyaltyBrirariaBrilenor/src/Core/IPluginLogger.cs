/*
 * Logging contract with info, warn and error levels. Each level offers a plain message and format
 * overloads taking one, two, three or any number of arguments, and error also accepts an
 * exception. ApiClient receives it through its constructor and reports requests, responses and
 * failures through Info and Error.
 */
using System;

namespace ObriRel.Loyalty.Briraria.Brilenor.Core
{
    public interface IPluginLogger
    {
        void Info(string message);
        void InfoFormat(string format, object arg);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, params object[] args);

        void Warn(string message);
        void WarnFormat(string format, object arg);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, params object[] args);

        void Error(string message);
        void Error(string message, System.Exception exception);
        void ErrorFormat(string format, object arg);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(string format, params object[] args);
    }
}
