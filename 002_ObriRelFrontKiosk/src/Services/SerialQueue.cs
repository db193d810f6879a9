using System;
using System.Threading.Tasks;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services
{
    /// <summary>
    /// Runs queued actions one after another, in order, off the caller's thread; a failing action is
    /// logged and the next one still runs.
    /// </summary>
    public class SerialQueue
    {
        private readonly object _sync = new object();
        private Task _last = Task.CompletedTask;

        public Task Enqueue(Action action)
        {
            lock (_sync)
            {
                _last = _last.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error("Queued action failed", e);
                    }
                }, TaskScheduler.Default);
                return _last;
            }
        }
    }
}
