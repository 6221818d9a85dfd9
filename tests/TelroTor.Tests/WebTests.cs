using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace TelroTor.Tests
{
    [Collection("Host")]
    public class WebTests
    {
        private readonly HostFixture _host;

        public WebTests(HostFixture host)
        {
            this._host = host;
        }

        [Fact]
        public async Task ModuleList_ShowsEmailTemplates()
        {
            var page = await this._host.Client.GetStringAsync("/TelroTorConfiguration");

            Assert.Contains("Email Templates", page);
        }
    }
}
