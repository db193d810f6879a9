using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;

namespace ObriRel.Front.Kiosk.Tests
{
    public sealed class KioskTests : IClassFixture<KioskFixture>
    {
        private readonly KioskFixture _f;
        public KioskTests(KioskFixture fixture) => _f = fixture;

        [Fact]
        public void Probe()
        {
            foreach (var m in new[] { "GetConfig", "GetTheme", "GetDirectory", "GetActiveProducts", "GetProductGroups", "GetPaymentTypes" })
                Console.WriteLine(m + " => " + _f.Kiosk.Call(m).ToString(Newtonsoft.Json.Formatting.None));
            foreach (var b in new[] { "2000002012341", "2100004000035", "04601234567893", "123" })
                Console.WriteLine(b + " => " + _f.Kiosk.Call("getDish", b).ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
