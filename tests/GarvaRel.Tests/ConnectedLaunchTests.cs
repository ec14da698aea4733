/*
 * Tests Session.LaunchAsync, which returns the first screen's name: "home" when the settings still
 * name an active organization, and "switch organization" after a disconnect. EndProcessAsync
 * imitates a restart by disconnecting while keeping the active organization id. The crash-report
 * test waits, with RegistrationTests' Until, for the report to be cleared, then finds it among the
 * server's logs.
 */
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using Xunit;
using static GarvaRel.Tests.RegistrationTests;

namespace GarvaRel.Tests
{
    // The launcher's connected path: a later start of the app with an organization it was connected to.
    public class ConnectedLaunchTests
    {
        [Fact]
        public async Task ALaterStartConnectsToTheActiveOrganizationOpensHomeAndSendsTheStoredCrashReport()
        {
            var org = await Session.ConnectNewUserAsync();
            await EndProcessAsync();
            // The report text includes the organization id, so the log can be told apart from
            // those of other tests.
            Settings.Instance.CrashReport = "System.NullReferenceException at " + org.Id;

            Assert.Equal("home", await Session.LaunchAsync());

            Assert.Equal(org.Id, OrganizationConnection.Instance.OrganizationId);
            Assert.Equal(org.User.AuthToken, OrganizationConnection.Instance.User.AuthToken);
            // The stored report is cleared only after it has been sent; the server log must then
            // carry type AndroidCrash and this user's id.
            await Until(() => Settings.Instance.CrashReport == null);
            var log = App.Server.Logs.Single(l => l.Data == "System.NullReferenceException at " + org.Id);
            Assert.Equal("AndroidCrash", log.Type);
            Assert.Equal(org.User.UserId, log.UserId);
        }

        [Fact]
        public async Task AStartAfterDisconnectingOpensTheOrganizationList()
        {
            await Session.ConnectNewUserAsync();
            await OrganizationConnection.DisconnectAsync();

            Assert.Equal("switch organization", await Session.LaunchAsync());
            Assert.Null(OrganizationConnection.Instance);
        }

        // What ending the app's process leaves: no connection in memory, the settings naming the active organization.
        private static async Task EndProcessAsync()
        {
            var active = Settings.Instance.ActiveOrganizationId;
            await OrganizationConnection.DisconnectAsync();
            // The id is saved before disconnecting and written back afterwards, so the settings
            // name the organization whatever DisconnectAsync does to them.
            Settings.Instance.ActiveOrganizationId = active;
        }
    }
}
