/*
 * Drives the organization list, the switch screen and the organization info and pager view models.
 * It checks which callback each action ends in, which organization OrganizationConnection.Instance
 * points to afterwards, and what the DAO still stores. Most facts connect a new user to GARVA and
 * then add NORTH, which becomes the connected one. Position maps an organization to its row, so
 * clicks target an organization rather than a row number. Until and Shown come from
 * RegistrationTests, and dialog answers, collaboration flags and pending addresses are changed
 * inside try/finally so a failing fact restores them.
 */
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.DialogViewModels;
using GarvaRel.Stubs.Platform;
using Res;
using Xunit;
using static GarvaRel.Tests.RegistrationTests;

namespace GarvaRel.Tests
{
    // Selecting and switching organizations; organization information: connect, disconnect, delete, refresh.
    public class OrganizationTests
    {
        [Fact]
        public async Task AUserSwitchesBetweenHisTwoOrganizationsFromTheList()
        {
            var garva = await Session.ConnectNewUserAsync();
            var north = await Session.AddOrganizationAsync("NORTH");
            // Set by the switched callback; the fact waits on it after the click.
            var finished = false;
            var list = Screen.Attach(new OrganizationListViewModel(null, () => { }, p => { }, () => finished = true, () => { }));
            await list.PopulateOrgList();
            // Positions are looked up after the list is filled; NORTH, added last, is the
            // connected row.
            var garvaPosition = Position(list, garva);
            Assert.Equal(Position(list, north), list.ConnectedToOrgPosition);
            Assert.Equal(strings.switch_organization, list.ScreenTitle);

            var dialogs = Screen.Dialogs.Count;
            // Clicking GARVA shows the switch dialog; with the default answer of 0 the switch goes
            // ahead and the switched callback runs.
            list.CellClicked(garvaPosition);
            await Until(() => finished);

            // Exactly one dialog, of the switch type, was shown since the click.
            Assert.IsType<SwitchOrganizationDialogModel>(Screen.Dialogs.Skip(dialogs).Single());
            Assert.Equal(garva.Id, OrganizationConnection.Instance.OrganizationId);
            Assert.Equal(garvaPosition, list.ConnectedToOrgPosition);
            Assert.True(list.IsSelectedCell(garvaPosition));
        }

        [Fact]
        public async Task TheListGoesHomeForTheConnectedOrganizationAndSwitchesOnlyWhenConfirmedAndNotInitializingCollaboration()
        {
            var garva = await Session.ConnectNewUserAsync();
            var north = await Session.AddOrganizationAsync("NORTH");
            string went = null;
            var list = Screen.Attach(new OrganizationListViewModel(null, () => went = "home", p => { }, () => went = "switched", () => went = "cancelled"));
            await list.PopulateOrgList();

            // Clicking the connected organization goes home without a dialog.
            list.CellClicked(Position(list, north));
            Assert.Equal("home", went);

            // Answering 1 declines the switch dialog, so the cancelled callback runs.
            Screen.Answer = d => 1;
            try
            {
                list.CellClicked(Position(list, garva));
            }
            finally
            {
                Screen.Answer = d => 0;
            }
            Assert.Equal("cancelled", went);

            went = null;
            // While collaboration initialization is not completed, the click shows only the
            // collaboration message and runs the cancelled callback instead of switching.
            list.IsCollabInitCompleted = false;
            try
            {
                var shown = Shown(() => list.CellClicked(Position(list, garva)));
                Assert.Equal(strings.collaboration_init_completed, Assert.Single(shown).Message);
            }
            finally
            {
                list.IsCollabInitCompleted = true;
            }
            Assert.Equal("cancelled", went);
            // None of the three clicks moved the connection off NORTH.
            Assert.Equal(north.Id, OrganizationConnection.Instance.OrganizationId);
        }

        [Fact]
        public async Task TheSwitchScreenAddsAnOrganizationOrResumesAVerification()
        {
            await Session.ConnectNewUserAsync();
            var added = 0;
            var viewModel = Screen.Attach(new SwitchOrganizationViewModel(() => added++));
            Assert.Equal(strings.switch_organization, viewModel.ActionBarTitle);
            // With no address under verification, OnCreate does not call the add callback.
            viewModel.OnCreate();
            Assert.Equal(0, added);

            // Pressing add counts once, and OnCreate with an address under verification counts a
            // second time, for 2 in all.
            viewModel.AddOrganizationPressed();
            Settings.Instance.EmailUnderVerification = Session.NewEmail();
            try
            {
                viewModel.OnCreate();
            }
            finally
            {
                // Cleared in finally so the pending address does not reach other facts.
                Settings.Instance.ClearVerifyingEmail();
            }

            Assert.Equal(2, added);
        }

        [Fact]
        public async Task OrganizationInfoConnectsDisconnectsAndDeletesOrganizations()
        {
            var garva = await Session.ConnectNewUserAsync();
            var north = await Session.AddOrganizationAsync("NORTH");
            var info = Screen.Attach(new OrganizationInfoViewViewModel(null));
            info.LoadDataForOrganization(garva);
            // GARVA is not the connected organization at this point, so its connected text is
            // empty and reports is listed as enabled.
            Assert.Equal("", info.ConnectedText);
            Assert.Contains(info.OrgFeatures.OrderedList, f => f.Item1 == strings.reports && f.Item2);

            var home = false;
            // Connecting runs the home callback and moves the connection to GARVA.
            await info.Connect(() => home = true);
            Assert.True(home);
            Assert.Equal(garva.Id, OrganizationConnection.Instance.OrganizationId);
            Assert.Equal(strings.you_are_connected_to, info.ConnectedText);

            // Confirming the disconnect dialog runs DisconnectPressed; the fact polls until no
            // connection remains, then checks that no active organization id is stored.
            var dialog = new DisconnectFromOrganizationDialogViewModel(info.OrgName, () => info.DisconnectPressed());
            Assert.Contains(garva.Name, dialog.Body);
            dialog.RightButtonAction();
            await Until(() => OrganizationConnection.Instance == null);
            Assert.Equal(0, Settings.Instance.ActiveOrganizationId);

            var dao = DiContainer.Default.Resolve<IDao>();
            // The pager opens on GARVA's index in the stored order and calls shown once it has
            // loaded.
            var position = (await dao.LoadAll<Organization>()).FindIndex(o => o.Id == garva.Id);
            var shown = false;
            var pager = new OrganizationInfoViewModel(position, () => shown = true);
            await Until(() => shown);
            Assert.Equal(garva.Name, pager.ActionBarTitle);
            // The info screen deletes GARVA from storage and the pager then moves on to NORTH. The
            // verified address survives GARVA's deletion but is gone once NORTH is deleted.
            await info.DeleteConfirmed();
            await pager.DeleteConfirmed();
            Assert.Null(await dao.Find<Organization>(garva.Id));
            Assert.NotNull(await dao.Find<VerifiedEmail>(garva.VerifiedEmailId));
            Assert.Equal(north.Id, pager.Organization.Id);
            info.LoadDataForOrganization(north);
            await info.DeleteConfirmed();
            Assert.Null(await dao.Find<VerifiedEmail>(garva.VerifiedEmailId));
            await pager.DeleteConfirmed(); // north was the last of the list: the pager moves to the new last one, if any
            // The pager ends on the last stored position; with no organization left that is 0 - 1
            // = -1.
            Assert.Equal((await dao.LoadAll<Organization>()).Count - 1, pager.position);
        }

        [Fact]
        public async Task RefreshShowsTheAdministratorsChangesAndKeepsTheUsersChoices()
        {
            var garva = await Session.ConnectNewUserAsync();
            var info = Screen.Attach(new OrganizationInfoViewViewModel(null));
            info.LoadDataForOrganization(garva);
            // The user's preference is set to false before the refresh, so the fact can show that
            // the refresh keeps it.
            await info.MarkUserPreferenceFlagAsync(false);
            // An administrator's change on the server turns reporting off; the finally block turns
            // it back on for other facts.
            App.Server.ChangeOrganization("GARVA", o => o.Settings.MobileFeatureEnabled["Report"] = false);
            try
            {
                var finished = false;
                info.StartRefresh(() => finished = true);
                await Until(() => finished);
            }
            finally
            {
                App.Server.ChangeOrganization("GARVA", o => o.Settings.MobileFeatureEnabled["Report"] = true);
            }

            // After the refresh, reports shows as off, the user's choice is still false, and the
            // screen's organization is the same object the connection uses.
            Assert.False(info.IsRefreshing);
            Assert.Contains(info.OrgFeatures.OrderedList, f => f.Item1 == strings.reports && !f.Item2);
            Assert.False(info.organization.UserLocationPreference);
            Assert.Same(info.organization, OrganizationConnection.Instance.Configuration);
        }

        private static int Position(OrganizationListViewModel list, Organization org)
        {
            // Single fails if the organization is missing from the list or appears in it twice.
            return Enumerable.Range(0, list.GetTotalNumberOfEntries()).Single(i => list.GetMenuByPosition(i).Organization.Id == org.Id);
        }
    }
}
