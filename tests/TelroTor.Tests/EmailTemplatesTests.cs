/*
 * Drives the email-layout pages and the send action of the example host over HTTP through the
 * shared fixture, then checks both the returned HTML and the rows read back with DotEntity's
 * EntitySet. The fixture's client does not follow redirects, so a successful save is seen as its
 * Location header rather than as the next page. The layout test deletes the layout it creates,
 * leaving the table as it found it.
 */
using System.Linq;
using System.Threading.Tasks;
using DotEntity;
using Nop.Services.Messages;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;
using Xunit;

namespace TelroTor.Tests
{
    /// <summary>
    /// The layout pages inside Configure, and sending, through the example host.
    /// </summary>
    [Collection("Host")]
    public class EmailTemplatesTests
    {
        private const string Module = "/TelroTorConfiguration/EmailTemplates/EmailTemplates/";

        private readonly HostFixture _host;

        public EmailTemplatesTests(HostFixture host)
        {
            this._host = host;
        }

        [Fact]
        public async Task Layouts_AreCreatedListedEditedAndDeleted()
        {
            // Id 0 asks for a new layout; ApplyToIds is posted once per ticked template, so the
            // action receives the ids 1 and 3.
            var created = await this._host.PostAsync(Module + "EditTemplate", ("Id", "0"), ("Name", "Plain layout"),
                ("EmailTemplate", "<div>%Message.Content%</div>"), ("ApplyToIds", "1"), ("ApplyToIds", "3"), ("save", "save"));
            Assert.Equal(Module + "List", created.Headers.Location.OriginalString);
            var layout = EntitySet<RoastedEmailTemplate>.Where(x => x.Name == "Plain layout").SelectSingle();
            // The list is expected to show the applied templates, ids 1 and 3, by their names
            // joined with a line break.
            Assert.Contains("Customer.WelcomeMessage<br/>Customer.PasswordRecovery", await this._host.Client.GetStringAsync(Module + "List"));

            var form = await this._host.Client.GetStringAsync(Module + "EditTemplate?id=" + layout.Id);
            Assert.Contains("value=\"Plain layout\"", form);
            Assert.Contains("<input type=\"checkbox\" name=\"ApplyToIds\" value=\"3\" checked=\"checked\" />", form);

            // ApplyToIds is left out of this post; only the new name and the fallback flag are
            // checked afterwards.
            await this._host.PostAsync(Module + "EditTemplate?id=" + layout.Id, ("Id", layout.Id.ToString()), ("Name", "Edited layout"),
                ("EmailTemplate", "<p>%Message.Content%</p>"), ("UseAsFallbackTemplate", "true"), ("save", "save"));
            var edited = EntitySet<RoastedEmailTemplate>.Where(x => x.Id == layout.Id).SelectSingle();
            Assert.Equal("Edited layout", edited.Name);
            Assert.True(edited.UseAsFallbackTemplate);
            Assert.Contains("Edited layout", await this._host.Client.GetStringAsync(Module + "List"));

            await this._host.PostAsync(Module + "EditTemplate?id=" + layout.Id, ("id", layout.Id.ToString()), ("delete", "delete"));
            // A null from SelectSingle is taken to mean the row is gone.
            Assert.Null(EntitySet<RoastedEmailTemplate>.Where(x => x.Id == layout.Id).SelectSingle());
            Assert.DoesNotContain("Edited layout", await this._host.Client.GetStringAsync(Module + "List"));
        }

        [Fact]
        public async Task Editor_ListsTheModuleTokensWhileItIsActive()
        {
            var form = await this._host.Client.GetStringAsync(Module + "EditTemplate");

            Assert.Contains("%Store.Name%", form);
            Assert.Contains("%Customer.Name%", form);
            Assert.Contains("%Customer.AccountInfoUrl%", form);
            Assert.Contains("%Customer.OrderHistoryUrl%", form);
        }

        [Fact]
        public async Task Send_QueuesTheTemplatesOwnBodyWithTokensReplaced()
        {
            await this._host.PostAsync("/Admin/Home/Send", ("messageTemplateId", "1"), ("toEmail", "joe@example.test"));

            // Last() assumes the send appends the newest queued email, so mails queued by earlier
            // tests do not interfere.
            var email = (await this._host.Get<IQueuedEmailService>().GetAllQueuedEmailsAsync()).Last();
            Assert.Equal("joe@example.test", email.To);
            Assert.Equal("Welcome to Example store", email.Subject);
            Assert.Equal("<p>Hello Ada, welcome to <a href=\"http://127.0.0.1:5080/\">Example store</a>.</p>", email.Body);
            Assert.DoesNotContain(Helper.GetPoweredBySignature(true), email.Body);
        }
    }
}
