/*
 * Writes errors to the plugin log and turns network failures found in nested exceptions into a
 * short on-screen message.
 */
using System;
using Resto.Front.Api;

namespace SymeVo.Sydafen.Exceptions;

public class ExceptionHandler
{
    public static void Handle(string source, string message)
    {
        PluginContext.Log.Error($"[{source}] - {message}");
    }

    public static void ApiErrorHandle(Exception ex)
    {
        // Checks the inner exception chain one level at a time, never the outer message, and shows
        // the 15-second internet warning for the first match. If nothing matches, nothing is
        // shown.
        if (ex.InnerException != null)
        {
            if (ex.InnerException.Message.Contains("Невозможно разрешить удаленное имя") ||
                ex.InnerException.Message.Contains("Невозможно соединиться с удаленным сервером"))
                PluginContext.Operations.AddErrorMessage("Проверьте подключение к интернету", SydafenPlugin.Sender,
                    TimeSpan.FromSeconds(15));
            else
                ApiErrorHandle(ex.InnerException);
        }
    }
}
