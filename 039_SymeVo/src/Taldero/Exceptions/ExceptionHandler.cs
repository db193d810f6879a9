using System;
using Resto.Front.Api;

namespace SymeVo.Taldero.Exceptions
{
    /// <summary>
    /// Error handler service
    /// </summary>
    public class ExceptionHandler
    {
        /// <summary>
        /// Main handle method
        /// </summary>
        /// <param name="source">source caller class name</param>
        /// <param name="message">exception message</param>
        public static void Handle(string source, string message)
        {
            PluginContext.Log.Error($"[{source}] - {message}");
        }
        
        /// <summary>
        /// Обработка ошибок запросов главного класса к api
        /// </summary>
        /// <param name="ex">Ошибка</param>
        public static void ApiErrorHandle(Exception ex)
        {
            // Connection failures arrive wrapped, so the chain of inner exceptions is walked until
            // a known network message is found or the chain ends; the outermost message itself is
            // never checked.
            if (ex.InnerException != null)
            {
                // These are the localized texts of the network errors, so the match works only
                // when the system runs in Russian.
                if (ex.InnerException.Message.Contains("Невозможно разрешить удаленное имя") || 
                    ex.InnerException.Message.Contains("Невозможно соединиться с удаленным сервером"))
                {
                    PluginContext.Operations.AddErrorMessage("Проверьте подключение к интернету", 
                        "Food-x Plugin", TimeSpan.FromSeconds(15));
                    // Staff see one warning for 15 seconds, and nothing is logged for it.
                    return;
                }
                ApiErrorHandle(ex.InnerException);
            }
        }
    }
}
