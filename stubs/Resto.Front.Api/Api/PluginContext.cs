// Stand-in for the front program's plugin API: the entry points a plugin reaches (see README, stubs).
using System;

namespace Resto.Front.Api
{
    /// <summary>Implemented by every front plugin; the host constructs it and disposes it on stop.</summary>
    public interface IFrontPlugin : IDisposable { }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(string format, params object[] args);
    }

    public partial interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
        string GetConfigsDirectoryPath();
    }

    /// <summary>What the host hands to the plugin's domain.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static ILog Log { get; internal set; }
        public static IIntegrationService Integration { get; internal set; }
        /// <summary>The stand-in refuses every licence slot (it stands in for a licence server).</summary>
        public static Licensing.ILicensingService Licensing { get; } = new Host.RefusingLicensing();

        /// <summary>Asks the host to stop this plugin.</summary>
        public static void Shutdown() => Host.PluginDomain.Current?.RequestShutdown();
        public static void Shutdown(string reason) { Log?.Info("Shutdown: " + reason); Shutdown(); }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}
