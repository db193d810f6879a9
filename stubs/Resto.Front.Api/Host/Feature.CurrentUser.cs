// Stand-in host (see README, stubs): the user working at the terminal. When a user logs in (by PIN)
// the program raises CurrentUserChanged in every plugin's domain.
namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        /// <summary>Logs in the user with this PIN and tells the plugins.</summary>
        public void LogIn(string pin)
        {
            var userId = AuthenticateByPin(pin).UserId;
            foreach (var listener in Listeners<PluginDomain>())
                Raise(() => listener.OnCurrentUserChanged(userId));
        }
    }

    public partial class PluginDomain
    {
        // the user just logged in; should they be gone, Users.First's exception as before
        public void OnCurrentUserChanged(System.Guid userId) => _currentUserChanged.OnNext(UserOf(userId) ?? throw new System.InvalidOperationException("Sequence contains no matching element"));
    }
}
