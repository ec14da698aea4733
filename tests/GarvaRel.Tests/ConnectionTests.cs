using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using Xunit;

namespace GarvaRel.Tests
{
    // What OrganizationConnection starts: configuration polling and event-category polling (refreshed directly here).
    public class ConnectionTests
    {
        [Fact]
        public async Task AConfigurationRefreshTakesTheAdministratorsChangeAndStoresIt()
        {
            var org = await Session.ConnectNewUserAsync();
            var connection = OrganizationConnection.Instance;
            var updates = 0;
            // Counts OnUpdateHandler calls; the test only requires at least one.
            connection.OnUpdateHandler += () => updates++;
            App.Server.ChangeOrganization("GARVA", o => o.Name = "GarvaRel Renamed");
            try
            {
                await connection.RefreshConfigurationAsync();
            }
            finally
            {
                App.Server.ChangeOrganization("GARVA", o => o.Name = "GarvaRel Test Organization");
            }

            Assert.True(updates > 0);
            Assert.Equal("GarvaRel Renamed", connection.Configuration.Name);
            Assert.Equal(org.Id, connection.Configuration.Id);
            // Id and auth token are expected to survive the refresh unchanged, while the name is
            // replaced in memory and in the stored row.
            Assert.Equal(org.User.AuthToken, connection.User.AuthToken);
            Assert.Equal("GarvaRel Renamed", (await DiContainer.Default.Resolve<IDao>().Find<Organization>(org.Id)).Name);
        }

        [Fact]
        public async Task ACategoriesRefreshReplacesTheStoredCategoriesAndTheCheckoutFeature()
        {
            var org = await Session.ConnectNewUserAsync();
            var connection = OrganizationConnection.Instance;
            // GARVA supports checkout before the change, so the later False shows the refresh
            // turned it off.
            Assert.True(connection.Configuration.IsCheckoutFeatureSupported);
            var checkout = App.Server.FindOrganizationByCode("GARVA").EventCategories.Single(c => c.Type == "Checkout");
            App.Server.ChangeOrganization("GARVA", o => o.EventCategories.Remove(checkout));
            try
            {
                await connection.RefreshCategoriesAsync();
            }
            finally
            {
                // Insert(2, …) puts Checkout back in its place, after Panic and Checkin.
                App.Server.ChangeOrganization("GARVA", o => o.EventCategories.Insert(2, checkout));
            }

            // The expected order is the server's list without Checkout.
            Assert.Equal(new[] { "Panic", "Checkin", "Report", "Report" }, connection.EventCategories.All.Select(c => c.Type));
            Assert.False(connection.Configuration.IsCheckoutFeatureSupported);
            var stored = await DiContainer.Default.Resolve<IDao>().FindAll<EventCategory>(c => c.OrganizationId == org.Id);
            // Remote ids are sorted as strings so row order does not matter; exactly four rows
            // remain, so the removed category's row is gone as well.
            Assert.Equal(new[] { "1", "2", "4", "5" }, stored.Select(c => c.RemoteId).OrderBy(id => id));
        }
    }
}
