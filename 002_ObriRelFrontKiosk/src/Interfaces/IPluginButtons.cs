namespace ObriRel.Front.Kiosk.Interfaces;

/// <summary>
/// The cashier's buttons (plugins menu, payment screen); disposing removes them.
/// </summary>
public interface IPluginButtons : IDisposable
{
}
