using System.Reflection;

namespace Get.Component.JsonConfig.Abstractions;

/// <summary>
/// Represents a service for managing strongly-typed user settings loaded from a JSON file.
/// </summary>
/// <typeparam name="TSettings">
/// The type of the settings object.
/// </typeparam>
/// <remarks>
/// The service watches the underlying settings file for changes and raises a <see cref="Changed"/> event accordingly.
/// It supports reading, updating, saving, and disposing the configuration resources.
/// </remarks>
public interface IConfigService<TSettings> : IDisposable
{
    /// <summary>
    /// Retrieves the entire settings object.
    /// </summary>
    /// <returns>
    /// The current instance of the <typeparamref name="TSettings"/> type.
    /// </returns>
    TSettings Get();

    /// <summary>
    /// Retrieves a computed value from the settings using a selector function.
    /// </summary>
    /// <typeparam name="T">The type of the value returned by the selector.</typeparam>
    /// <param name="selector">
    /// A function that extracts or computes a value from the settings object.
    /// </param>
    /// <returns>
    /// The value selected by the provided function.
    /// </returns>
    T Get<T>(Func<TSettings, T> selector);

    /// <summary>
    /// Saves the current state of the settings object to the underlying JSON file.
    /// </summary>
    void Save();

    /// <summary>
    /// Applies a modification to the settings object, then saves the updated settings.
    /// </summary>
    /// <param name="update">
    /// An action that modifies the provided settings object.
    /// </param>
    void Update(Action<TSettings> update);

    /// <summary>
    /// Sets a specific property in the settings object, then saves the updated settings.
    /// </summary>
    /// <typeparam name="T">The type of the value being set.</typeparam>
    /// <param name="setter">
    /// An action that sets a value on a specific property of the settings object.
    /// </param>
    /// <param name="value">The value to assign.</param>
    void Update<T>(Action<TSettings, T> setter, T value);

    /// <summary>
    /// Occurs when the settings file is changed externally.
    /// </summary>
    event EventHandler<TSettings>? Changed;
    
    /// <summary>
    /// Copies matching values from the assembly's legacy .dll.config applicationSettings section
    /// into the current settings, saves them, and then removes that section from the legacy file.
    /// It does nothing when the file or the section is missing. Values that are empty or fail to
    /// convert are skipped with a warning, and the section is left in place when no value was
    /// copied, so the call can safely be repeated at every start.
    /// </summary>
    void TryMigrateSettingsFromDotNetConfig<T>(Assembly assembly);
}
