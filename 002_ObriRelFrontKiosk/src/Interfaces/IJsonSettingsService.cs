using Resto.Front.Api.Attributes.JetBrains;

namespace ObriRel.Front.Kiosk.Interfaces;

/// <summary>
/// Settings store over AppSettings: read it whole or through a selector, change it through Update
/// callbacks, persist it with Save, and observe it through Changed.
/// </summary>
public interface IJsonSettingsService
{
    AppSettings Get();
    T Get<T>(Func<AppSettings, T> selector);
    void Save();
    void Update([InstantHandle] Action<AppSettings> update);
    void Update<T>(Action<AppSettings, T> setter, T value);
    event EventHandler<AppSettings>? Changed;
}
