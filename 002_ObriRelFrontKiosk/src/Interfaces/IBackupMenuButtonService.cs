/*
 * Contract for backup-menu button handling: a usage flag, a selection callback and a delete-button
 * update from a name-to-callback map.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IBackupMenuButtonService
{
    bool IsBackupMenuUsing { get; }
    void OnSelectBackupMenuCallback((IViewManager, IReceiptPrinter) obj);
    void UpdateDeleteBackupButtonState(Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> pluginButtonsActionNamesByCallbacks);
}
