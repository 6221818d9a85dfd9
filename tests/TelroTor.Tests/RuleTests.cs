/*
 * Calls the pure helper rules directly, with no running host: host-name parsing, domain
 * comparison, embedded view paths, id-list serialization and wrapping a message body in a layout.
 */
using System.Collections.Generic;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;
using Xunit;

namespace TelroTor.Tests
{
    /// <summary>
    /// Rules that need no host: CoreHelper's hosts, domains, view names and id lists, and Templatify.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CoreHelper_HostNames()
        {
            // By default the path and a leading www are dropped, and with false the www stays
            // while the scheme still goes.
            Assert.Equal("shop.example", CoreHelper.GetHostName("www.shop.example/path"));
            Assert.Equal("www.shop.example", CoreHelper.GetHostName("https://www.shop.example", false));
            // Input with no host, whether empty or a bare scheme, gives null rather than an empty
            // string.
            Assert.Null(CoreHelper.GetHostName(""));
            Assert.Null(CoreHelper.GetHostName("http://"));
            Assert.Equal("https://shop.example", CoreHelper.AppendProtocolIfRequired("https://shop.example"));
            Assert.Equal("http://shop.example", CoreHelper.AppendProtocolIfRequired("shop.example"));
        }

        [Fact]
        public void CoreHelper_DomainsMatchOnHostIgnoringCaseAndWww()
        {
            // Scheme, path, letter case and a www prefix are all ignored, and a null side makes
            // the result false.
            Assert.True(CoreHelper.DoDomainsHaveSameHosts("http://WWW.Shop.example/a", "shop.example"));
            Assert.False(CoreHelper.DoDomainsHaveSameHosts("shop.example", "other.example"));
            Assert.False(CoreHelper.DoDomainsHaveSameHosts(null, "shop.example"));
        }

        [Fact]
        public void CoreHelper_EmbeddedViewNamesAndIdLists()
        {
            // With true the path is rooted at /Core, and otherwise at /Modules plus the first
            // segment, which then appears twice: EmailTemplates/List gives
            // /Modules/EmailTemplates/Views/EmailTemplates/List.cshtml.
            Assert.Equal("/Core/Views/Core/Modules.cshtml", CoreHelper.GetEmbeddedViewName("Core/Modules", true));
            Assert.Equal("/Modules/EmailTemplates/Views/EmailTemplates/List.cshtml", CoreHelper.GetEmbeddedViewName("EmailTemplates/List"));
            // The ids come back in their order, and null reads as an empty list rather than null.
            Assert.Equal(new List<int> { 1, 3 }, CoreHelper.DataDeserializeToIntegerList(CoreHelper.DataSerialize(new List<int> { 1, 3 })));
            Assert.Empty(CoreHelper.DataDeserializeToIntegerList(null));
        }

        [Fact]
        public void Templatify_WrapsOnlyInALayoutThatHoldsTheContent()
        {
            // Only a layout holding %Message.Content% is used: the body replaces the token, the
            // signature goes in front and replaced becomes true.
            var layout = new RoastedEmailTemplate { EmailTemplate = "<div>%Message.Content%</div>" };
            Assert.Equal(Helper.GetPoweredBySignature(true) + "<div><p>Hi</p></div>", Helper.Templatify(layout, "<p>Hi</p>", out var replaced));
            Assert.True(replaced);

            // A layout without the token, or no layout at all, returns the body untouched with
            // replaced false.
            Assert.Equal("<p>Hi</p>", Helper.Templatify(new RoastedEmailTemplate { EmailTemplate = "<div></div>" }, "<p>Hi</p>", out replaced));
            Assert.False(replaced);
            Assert.Equal("<p>Hi</p>", Helper.Templatify(null, "<p>Hi</p>", out replaced));
            Assert.False(replaced);
        }
    }
}
