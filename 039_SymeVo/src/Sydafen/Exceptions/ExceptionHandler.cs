/*
 * Writes plugin errors to the front log tagged with a source, and shows a 15-second notice to
 * check the internet when an API exception's inner chain reports a connection failure.
 */
using Resto.Front.Api;
using System;

namespace SymeVo.Sydafen.Exceptions
{
    public class ExceptionHandler
    {
        public static void Handle(string source, string message)
        {
            PluginContext.Log.Error($"[{source}] - {message}");
        }

        public static void ApiErrorHandle(Exception ex)
        {
            if (ex.InnerException != null)
            {
                if (ex.InnerException.Message.Contains("Невозможно разрешить удаленное имя") || ex.InnerException.Message.Contains("Невозможно соединиться с удаленным сервером"))
                {
                    PluginContext.Operations.AddErrorMessage("Проверьте подключение к интернету", "Sydafen Plugin", TimeSpan.FromSeconds(15));
                    return;
                }
                // Only inner exceptions are checked; recursion stops at the first matching message
                // or, silently, at the innermost exception.
                ApiErrorHandle(ex.InnerException);
            }
        }
    }
}
