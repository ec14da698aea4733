/*
 * Tests the self-service profile screen: loading fields from the server, editing and saving them,
 * checking values before sending, and reporting field errors from the server and a failed load.
 * OpenProfileAsync attaches the view model with the callbacks each test needs and awaits the load.
 * Edit marks both the field and the view model as edited, which is what ValidateUpdatedRecords and
 * UpdateSelfServiceProfileAsync look at.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Utils;
using GarvaRel.Stubs.Platform;
using Res;
using Shared.Model.SelfService;
using Shared.ViewModel.SelfService;
using Xunit;

namespace GarvaRel.Tests
{
    public class MyProfileTests
    {
        [Fact]
        public async Task AnEditedFieldIsStoredAndShowsOnReload()
        {
            await Session.ConnectNewUserAsync();
            var saved = false;
            var profile = await OpenProfileAsync(onSuccess: () => saved = true);
            var workEmail = Item(profile, "EMAIL-WORK");
            // The work email comes from the user's account on the server.
            Assert.Equal(App.Server.Users.Single(u => u.UserId == OrganizationConnection.Instance.User.UserId).Email, workEmail.Value);
            // The work email is read-only in the profile.
            Assert.False(workEmail.IsEditable);

            Edit(profile, "FIRSTNAME", "Ada");
            // Edit returns the field, so the mobile phone's extension can be set as well.
            Edit(profile, "PHONE-MOBILE", "555 0101").Extn = "12";
            // Validation passes before the update is sent.
            Assert.True(profile.ValidateUpdatedRecords());
            await profile.UpdateSelfServiceProfileAsync();

            Assert.True(saved);
            // A successful save clears every field's edited flag.
            Assert.DoesNotContain(profile.ProfileData, p => p.IsEdited);
            // Later the organization's token has run out: the reload fetches a new configuration and tries again.
            App.Server.ExpireIwsAccessToken(OrganizationConnection.Instance.User.UserId);
            // The reload still succeeds after the token expires and shows the saved values.
            var reloaded = await OpenProfileAsync();
            Assert.Equal("Ada", Item(reloaded, "FIRSTNAME").Value);
            Assert.Equal(("555 0101", "12"), (Item(reloaded, "PHONE-MOBILE").Value, Item(reloaded, "PHONE-MOBILE").Extn));
        }

        [Fact]
        public async Task EditsAreCheckedBeforeSending()
        {
            await Session.ConnectNewUserAsync();
            var profile = await OpenProfileAsync();

            // Each check returns the field's message, or null when the value is valid.
            Assert.Equal(strings.invalid_email, Check(profile, "EMAIL-PERSONAL", "ada.example.com"));
            Assert.Null(Check(profile, "EMAIL-PERSONAL", "ada@example.com"));
            Assert.Equal(strings.characters_not_allowed, Check(profile, "PHONE-MOBILE", "555-CALL"));
            Assert.Null(Check(profile, "PHONE-MOBILE", "+1 (555) 010-1234"));
            // A blank SMS number passes, while a blank first name fails because that field is
            // mandatory.
            Assert.Null(Check(profile, "SMS-MOBILE", " "));
            Assert.Equal(strings.mandatory_field, Check(profile, "FIRSTNAME", " "));
            // The last name must be 2 to 30 characters: "L" is too short, and 31 letters are too
            // long.
            Assert.Equal(string.Format(strings.minimum_field_length, "2"), Check(profile, "LASTNAME", "L"));
            Assert.Equal(string.Format(strings.maximum_field_length, "30"), Check(profile, "LASTNAME", new string('L', 31)));

            // Only edited fields count: the empty mandatory first name was not touched.
            Edit(profile, "EMAIL-PERSONAL", "ada@example.com");
            Assert.True(profile.ValidateUpdatedRecords());
            Edit(profile, "EMAIL-PERSONAL", "ada.example.com");
            Assert.False(profile.ValidateUpdatedRecords());
        }

        [Fact]
        public async Task TheServersFieldErrorsAndAnOfflineLoadAreReported()
        {
            await Session.ConnectNewUserAsync();
            List<IWSAPIError> fieldErrors = null;
            var profile = await OpenProfileAsync(onUpdateError: errors => fieldErrors = errors);
            // No letters, so the app lets it through; the server refuses the character.
            Edit(profile, "PHONE-MOBILE", "555#0101");
            Edit(profile, "LASTNAME", "Lovelace");
            await profile.UpdateSelfServiceProfileAsync();

            // The server rejects only the phone field, and it comes back as the single field
            // error.
            Assert.Equal("PHONE-MOBILE", Assert.Single(fieldErrors).Field);
            // A failed update leaves the other edited fields still marked edited, so they are not
            // lost.
            Assert.True(Item(profile, "LASTNAME").IsEdited);

            // Error.Ok is the starting value, so a load that reports no error fails the assertion.
            Error loadError = Error.Ok;
            StandInConnectivity.Connected = false;
            try
            {
                await OpenProfileAsync(onError: error => loadError = error);
            }
            finally
            {
                StandInConnectivity.Connected = true;
            }
            // A load while offline reports CannotConnect through the error callback.
            Assert.Equal(Error.CannotConnect, loadError);
        }

        // The My profile screen: its view model loads the profile when the screen opens.
        private static async Task<MyProfileViewModel> OpenProfileAsync(Action<Error> onError = null, Action<List<IWSAPIError>> onUpdateError = null,
                                                                      Action onSuccess = null)
        {
            // Callbacks left null are passed through as null; the remaining callbacks do nothing.
            var profile = Screen.Attach(new MyProfileViewModel(() => { }, onError, onUpdateError, OrganizationConnection.Instance, () => { }, onSuccess));
            await profile.GetSelfServiceProfileAsync();
            return profile;
        }

        private static ProfileItem Item(MyProfileViewModel profile, string commonName)
        {
            return profile.ProfileData.Single(p => p.CommonName == commonName);
        }

        // What the screen does when the user types into a field.
        private static ProfileItem Edit(MyProfileViewModel profile, string commonName, string value)
        {
            var item = Item(profile, commonName);
            item.Value = value;
            // The view model's own flag has to be set too; marking only the field does not count.
            item.IsEdited = true;
            profile.IsEdited = true;
            return item;
        }

        // The field's error message for the value, null when valid.
        private static string Check(MyProfileViewModel profile, string commonName, string value)
        {
            var result = Item(profile, commonName).validator.Validate(value);
            return result.IsValid ? null : result.ErrorMessage;
        }
    }
}
