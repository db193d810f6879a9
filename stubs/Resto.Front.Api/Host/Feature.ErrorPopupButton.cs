// Stand-in host (see README, stubs): the error popup whose button caption the plugin names; shown
// on the host's console like the plain one.
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    internal partial class ConsoleViewManager
    {
        void IViewManager.ShowErrorPopup(string message, string buttonText) => _state.AddMessage("popup", message, "error");
    }
}
