/*
 * Tests the side menu: its single section, its entries and their order, what each entry opens, and
 * how entries follow the organization's features and the user's role. CreateMenu builds the menu
 * with callbacks that record screen names in a list. The feedback and admin-log callbacks record a
 * Mail instead, the admin log through a TaskCompletionSource because it arrives asynchronously.
 * The second test changes the organization's settings on the server and always restores them
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Controllers;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;
using Xunit;
using strings = Res.strings;

namespace GarvaRel.Tests
{
    public class NavigationMenuTests
    {
        /// <summary>
        /// Holds one mail the menu asks to send: recipient, subject, body and attachment path.
        /// </summary>
        private class Mail
        {
            public string Recipient, Title, Body, Path;
        }

        // The side menu as the home screen creates it; what each entry opens is recorded.
        private static NavigationMenuViewModel CreateMenu(List<string> opened, TaskCompletionSource<Mail> adminLog = null, List<Mail> feedback = null)
        {
            // The callbacks are passed in the constructor's order, and the URL callback records
            // the URL itself. The mail callbacks do nothing when no list or source is given.
            return Screen.Attach(new NavigationMenuViewModel(
                () => opened.Add("organization"), () => opened.Add("organization section"), () => opened.Add("switch organization"),
                () => opened.Add("faq"),
                (recipient, title, body, path) => feedback?.Add(new Mail { Recipient = recipient, Title = title, Body = body, Path = path }),
                (recipient, title, body, path) => adminLog?.TrySetResult(new Mail { Recipient = recipient, Title = title, Body = body, Path = path }),
                () => opened.Add("about"), url => opened.Add(url), () => opened.Add("tools"), () => opened.Add("publishing"),
                () => opened.Add("scenarios"), () => opened.Add("paired device"), () => opened.Add("logout"), () => opened.Add("map"),
                () => opened.Add("my profile"), () => opened.Add("subscriptions")));
        }

        /// <summary>
        /// Titles of the entries in section 0, in menu order.
        /// </summary>
        private static List<string> Titles(NavigationMenuViewModel menu)
        {
            return Enumerable.Range(0, menu.GetNumOfMenusInSection(0)).Select(i => menu.GetMenuInSection(0, i).Title).ToList();
        }

        [Fact]
        public async Task EachEntryOpensItsScreenAndTheAdminLogGoesToTheMailCallback()
        {
            var org = await Session.ConnectNewUserAsync();
            var opened = new List<string>();
            // Continuations run asynchronously, so the test's await does not continue inside the
            // menu's call that delivers the log.
            var adminLog = new TaskCompletionSource<Mail>(TaskCreationOptions.RunContinuationsAsynchronously);
            var feedback = new List<Mail>();
            var menu = CreateMenu(opened, adminLog, feedback);

            // The single section is headed by the user's organization.
            Assert.Equal(1, menu.GetNumOfSection());
            Assert.Equal(strings.my_organization, menu.GetSection(0).Title);
            // Logout is expected last, and only when the menu enables it.
            var logout = menu.IsLogOutMenuEnabled ? new[] { strings.menu_user_logout } : new string[0];
            Assert.Equal(new[] { org.Name, strings.paired_device, strings.my_profile, strings.subscriptions, strings.faqs, strings.send_feedback,
                                 strings.send_admin_log, strings.about_us, strings.terms_of_use }.Concat(logout), Titles(menu));
            // The total counts the section header as one more entry.
            Assert.Equal(menu.GetNumOfMenusInSection(0) + 1, menu.GetTotalNumberOfEntries());
            Assert.True(menu.IsSectionEntry(0));
            // Position 0 is the section header, so position 1 is the first menu entry.
            Assert.Same(menu.GetMenuInSection(0, 0), menu.GetMenuByPosition(1));
            var organization = Assert.IsType<OrganizationMenuEntry>(menu.GetMenuInSection(0, 0));
            // The organization entry lists its enabled features, joined with commas.
            Assert.Equal(string.Join(", ", strings.alerts, strings.emergencies, strings.reports, strings.check_in, strings.track_me, strings.alert_publishing),
                         organization.Features);

            // Runs every entry's action except logout, which would end the session.
            for (var i = 0; i < menu.GetNumOfMenusInSection(0); i++)
            {
                // Logout is skipped so the rest of the test keeps its connection.
                if (menu.GetMenuInSection(0, i).Title != strings.menu_user_logout)
                {
                    menu.GetMenuInSection(0, i).Action();
                }
            }
            // The admin log arrives later, so the test waits for it, at most 30 seconds.
            var log = await adminLog.Task.WaitAsync(TimeSpan.FromSeconds(30));

            // Feedback and admin log go to the mail callbacks instead, so only the other entries
            // appear here, in menu order; terms of use opens its URL.
            Assert.Equal(new[] { "organization", "paired device", "my profile", "subscriptions", "faq", "about",
                                 "http://legal.example/solution-license-agreement.html" }, opened);
            // Feedback produces exactly one mail.
            var mail = Assert.Single(feedback);
            Assert.Equal("mobile-support@garvarel.test", mail.Recipient);
            Assert.Equal(strings.send_feedback_subject, mail.Title);
            // Feedback carries no attachment.
            Assert.Null(mail.Path);
            Assert.Equal(org.DebugEmailAddress, log.Recipient);
            // The subject joins the version label with the app's version and build.
            Assert.Equal($"Admin log {strings.version}: {Settings.Instance.VersionAndBuild}", log.Title);
            Assert.Equal(strings.admin_log_email_message, log.Body);
            // The log file is named after the user and the organization, and holds the app's log.
            Assert.Equal($"AdminLog_{OrganizationConnection.Instance.User.UserId}_{org.VpsId}.txt", Path.GetFileName(log.Path));
            Assert.Contains("Get Configuration Sent", File.ReadAllText(log.Path));
        }

        [Fact]
        public async Task EntriesFollowTheOrganizationsFeaturesAndTheUsersRole()
        {
            // A new email with an account created on the server for the organization makes this
            // user an operator of the publishing organization.
            var email = Session.NewEmail();
            App.Server.AddIwsAccount("GARVA", email);
            await Session.ConnectNewUserAsync("GARVA", email);
            var opened = new List<string>();
            var menu = CreateMenu(opened);

            // An operator of an organization that publishes gets alert publishing, right after the organization.
            Assert.Equal(strings.alert_publishing, Titles(menu)[1]);
            menu.GetMenuInSection(0, 1).Action();
            Assert.Equal("publishing", opened.Single());

            // The finally block restores the organization even if an assertion fails, so later
            // tests see its default settings.
            try
            {
                // The administrator turns off emergencies, the alert button and the profile page: the menu follows on refresh.
                App.Server.ChangeOrganization("GARVA", o =>
                {
                    o.Settings.MobileFeatureEnabled["Emergency"] = false;
                    o.Settings.MobileFeatureEnabled["MyProfilePage"] = false;
                });
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
                // The menu does not rebuild on its own; after the configuration refresh it must be
                // refreshed as well.
                menu.RefreshMenus();
                var titles = Titles(menu);
                Assert.DoesNotContain(strings.paired_device, titles);
                Assert.DoesNotContain(strings.my_profile, titles);
                Assert.DoesNotContain(strings.subscriptions, titles);
                Assert.DoesNotContain(strings.emergencies, ((OrganizationMenuEntry)menu.GetMenuInSection(0, 0)).Features);

                // With emergencies on again, the alert button's own flag still hides the paired device.
                App.Server.ChangeOrganization("GARVA", o =>
                {
                    o.Settings.MobileFeatureEnabled["Emergency"] = true;
                    o.Settings.MobileFlags["EnablePersonalAlertButton"] = false;
                });
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
                menu.RefreshMenus();
                Assert.DoesNotContain(strings.paired_device, Titles(menu));
                Assert.Contains(strings.emergencies, ((OrganizationMenuEntry)menu.GetMenuInSection(0, 0)).Features);
            }
            finally
            {
                // Restores both features and removes the flag, so the organization goes back to
                // its defaults, then reloads the configuration.
                App.Server.ChangeOrganization("GARVA", o =>
                {
                    o.Settings.MobileFeatureEnabled["Emergency"] = true;
                    o.Settings.MobileFeatureEnabled["MyProfilePage"] = true;
                    o.Settings.MobileFlags.Remove("EnablePersonalAlertButton");
                });
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
            }
        }
    }
}
