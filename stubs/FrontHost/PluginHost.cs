// Stand-in for the front program (see README): starts each plugin in an AppDomain of its own,
// with the plugin's folder as its base and its .dll.config as its configuration file.
using System;
using System.Collections.Generic;
using System.IO;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public class LoadedPlugin
    {
        public string Name;
        public AppDomain Domain;
        public PluginDomain Side;
        public string PluginClass;
    }

    public class PluginHost : IDisposable
    {
        public HostState State { get; }
        public string WorkDirectory { get; }
        public List<LoadedPlugin> Plugins { get; } = new List<LoadedPlugin>();

        public PluginHost(HostState state, string workDirectory)
        {
            State = state;
            WorkDirectory = workDirectory;
        }

        /// <param name="configFile">the plugin's configuration; by default its own .dll.config</param>
        public LoadedPlugin Load(string assemblyPath, string configFile = null)
        {
            assemblyPath = Path.GetFullPath(assemblyPath);
            var name = Path.GetFileNameWithoutExtension(assemblyPath);
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(assemblyPath),
                ConfigurationFile = configFile ?? assemblyPath + ".config",
            };
            var domain = AppDomain.CreateDomain(name, null, setup);
            BootDomain(domain, name, setup.ConfigurationFile);
            var side = (PluginDomain)domain.CreateInstanceAndUnwrap(typeof(PluginDomain).Assembly.FullName, typeof(PluginDomain).FullName);
            side.Attach(State, name, Path.Combine(WorkDirectory, "data", name), Path.Combine(WorkDirectory, "config", name));
            var plugin = new LoadedPlugin { Name = name, Domain = domain, Side = side };
            Plugins.Add(plugin);
            plugin.PluginClass = side.Start(assemblyPath);
            return plugin;
        }

        /// <summary>
        /// Mono's settings provider reads "&lt;entry assembly&gt;.config", and a new domain has no entry
        /// assembly: a copy of this program, named after the plugin and carrying the plugin's config,
        /// is run (it returns at once) so that Properties.Settings read the plugin's .dll.config.
        /// </summary>
        private void BootDomain(AppDomain domain, string name, string configFile)
        {
            var boot = Path.Combine(WorkDirectory, "boot", name + ".exe");
            Directory.CreateDirectory(Path.GetDirectoryName(boot));
            File.Copy(typeof(PluginHost).Assembly.Location, boot, true);
            if (File.Exists(configFile)) File.Copy(configFile, boot + ".config", true);
            else File.Delete(boot + ".config");
            domain.ExecuteAssembly(boot, new[] { "--boot" });
        }

        public void Unload(LoadedPlugin plugin)
        {
            try { plugin.Side.Stop(); }
            catch (Exception e) { State.Output.WriteLine($"[host] {plugin.Name} failed to stop: {e.Message}"); }
            Plugins.Remove(plugin);
            AppDomain.Unload(plugin.Domain);
        }

        /// <summary>
        /// Stops every plugin as the front program stops them and keeps their domains: under Mono, plugin domains
        /// started in a process after others were unloaded failed to load their types (or crashed the process).
        /// </summary>
        public void Stop()
        {
            foreach (var plugin in Plugins) plugin.Side.Stop();
        }

        public void Dispose()
        {
            foreach (var plugin in Plugins.ToArray()) Unload(plugin);
        }
    }
}
