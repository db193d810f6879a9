// Stand-in host (see README, stubs): the user working at the terminal. When a user logs in (by PIN)
// the program raises CurrentUserChanged in every plugin's domain.
using System.Linq;

namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        /// <summary>Logs in the user with this PIN and tells the plugins.</summary>
        public void LogIn(string pin)
        {
            var userId = AuthenticateByPin(pin).UserId;
            IHostListener[] listeners;
            lock (_sync) listeners = _listeners.ToArray();
            foreach (var listener in listeners.OfType<PluginDomain>())
                Raise(() => listener.OnCurrentUserChanged(userId));
        }
    }

    public partial class PluginDomain
    {
        public void OnCurrentUserChanged(System.Guid userId) => _currentUserChanged.OnNext(State.Data.Users.First(u => u.Id == userId));
    }
}
