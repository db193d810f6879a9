/*
 * Periodically sends an HTTP request to a configured address and shows a plugin error message
 * whenever that check fails. SetTimer starts the timer, and each tick runs
 * CheckInternetConnection, which stores the result in a shared static flag before deciding whether
 * to report.
 */
using Resto.Front.Api;
using System.Net;
using System.Timers;

namespace SymeVo.Veltetec
{
    public static class CheckInternetConnectionTimer
    {
        static Timer _checkConnectionTimer;
        /// <summary>
        /// Overwritten on every tick, and only a 200 OK response sets it to true.
        /// </summary>
        static bool _isInternetAvailable;

        public static void SetTimer(double interval)
        {
            _checkConnectionTimer = new System.Timers.Timer(interval);
            _checkConnectionTimer.Elapsed += (s, e) =>
            {
                CheckInternetConnection();
            };
            // AutoReset keeps the timer firing every interval milliseconds, not just once.
            _checkConnectionTimer.AutoReset = true;
            _checkConnectionTimer.Enabled = true;
        }

        static void CheckInternetConnection()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.InternetCheckAddress);

                var response = (HttpWebResponse)request.GetResponse();

                // Any other status, such as 204, counts as unavailable, and the catch handles
                // requests that throw WebException.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    response.Close();
                    _isInternetAvailable = true;
                }
                else
                {
                    response.Close();
                    _isInternetAvailable = false;
                }
            }
            catch (WebException)
            {
                _isInternetAvailable = false;
            }

            if (!_isInternetAvailable)
            {
                // This runs on every failing tick, so an outage lasting three intervals produces
                // three messages.
                PluginContext.Operations.AddErrorMessage("Соединение с интернетом потеряно, плагин временно остановлен!", "VeltetecPlugin");
            }

        }
    }
}
