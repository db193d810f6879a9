using System;
using System.IO;
using System.Linq;
using FrontHost;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.RalreRex.Tests
{
    /// <summary>The plugin runs in its own domain, started as FrontHost does, against the back-office replacement.</summary>
    public sealed class RalreRexTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rr-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        private readonly RemoteServiceHost _service = new RemoteServiceHost(new BackOfficeRestService());

        public RalreRexTests()
        {
            _state.Output = TextWriter.Null;
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            _host.Dispose();
            _service.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Start(string password = BackOfficeRestService.Password)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymeVo.RalreRex.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:5040/", _service.BaseUrl)
                .Replace("<value>" + BackOfficeRestService.Password + "<", "<value>" + password + "<"));
            _host.Load(plugin, config);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private void Press(string caption)
        {
            _state.PressButton(_state.GetButtons().Single(b => b.Caption.Contains(caption)).Id);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void Start_ChecksTheSettingsAgainstTheServer_AndRegistersTheButtons()
        {
            Start();
            Assert.Contains(_state.Messages, m => m.StartsWith("notification: SymeVo.RalreRex - успешно запущен."));
            Assert.Equal(5, _state.GetButtons().Count(b => b.Plugin == "SymeVo.RalreRex"));
            Assert.Empty(((BackOfficeRestService)_service.Service).Sessions); // every login was followed by a logout
        }

        [Fact]
        public void WrongPassword_FailsThePingCheck_AndShutsThePluginDown()
        {
            Start(password: "wrong");
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Wrong login or password"));
            Assert.Contains(_state.Messages, m => m.StartsWith("host: the plugin asked to be shut down"));
        }

        [Fact]
        public void TestBouquet_WithoutTheFixedArticlesInTheMenu_CreatesNothing()
        {
            Start();
            Press("тестовый букет");
            Assert.Empty(((BackOfficeRestService)_service.Service).Products);
        }
    }
}
