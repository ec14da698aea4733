using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model.Collaboration;
using GarvaRel.Shared.Services.Collaboration;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.Collaboration;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    public class CollaborationTests
    {
        [Fact]
        public async Task CollaborationInitialisesAndSurvivesATokenRefresh()
        {
            var org = await Session.ConnectNewUserAsync();
            // The token is saved before the server expires it, so the test can show that
            // initialisation ends up with a different one.
            var expiredToken = org.ConfigIwsAccessToken;
            App.Server.ExpireIwsAccessToken(OrganizationConnection.Instance.User.UserId);

            var (collaboration, result) = await InitAsync();

            Assert.Equal(Error.Ok, result);
            Assert.NotEqual(expiredToken, collaboration.GetAccessToken());
            var user = collaboration.FinalUserAttributeModel;
            Assert.False(string.IsNullOrEmpty(user.ScsUserID) || string.IsNullOrEmpty(user.KmsKey));
            Assert.Equal("garva-collab", user.DomainID);
            Assert.StartsWith(App.ServerUrl, user.SCSDiscoveryURL);
        }

        [Fact]
        public async Task HomeEnrolsTheUserOnceAndThePagesIdsAreStored()
        {
            await Session.ConnectNewUserAsync();
            var connection = OrganizationConnection.Instance;
            // RunContinuationsAsynchronously keeps the test's continuation off the thread that
            // runs the auto-enrol callback.
            var enrolled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OpenHome(() => enrolled.TrySetResult(true)).CheckAndAutoEnrollUserForCollaboration();
            // WaitAsync throws a TimeoutException if the callback has not run within 10 s.
            Assert.True(await enrolled.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.True(connection.IsCollaborationAutoEnrolmentStarted);

            // The collaboration page opens and reports its endpoint and registration ids.
            var (collaboration, _) = await InitAsync();
            Assert.False(connection.IsCollabInitCompleted);
            // Reporting the endpoint id and then the registration id is expected to clear the
            // auto-enrolment flag, as checked next.
            await collaboration.UpdateEndPointIdForCollabUserAsync("endpoint-1");
            await collaboration.UpdateRegIdForCollabUserAsync("registration-1");
            Assert.False(connection.IsCollaborationAutoEnrolmentStarted);
            var added = false;
            // Pressing add on the organization list is expected to call its callback.
            Screen.Attach(new SwitchOrganizationViewModel(() => added = true)).AddOrganizationPressed();
            Assert.True(added);
            // The stored attributes are looked up by organization code and must hold the two ids
            // just reported.
            var stored = await new CollaborationAPIService().GetCollaborationUserAttributeFromDBAsync(connection.Configuration.Code);
            Assert.Equal(("endpoint-1", "registration-1"), (stored.EndPointID, stored.RegID));

            // The next home screen does not enrol again.
            var enrolledAgain = false;
            // Setting the flag by hand marks enrolment as already started. The test then waits for
            // home to clear the flag and expects the enrol action not to have run.
            connection.IsCollaborationAutoEnrolmentStarted = true;
            OpenHome(() => enrolledAgain = true).CheckAndAutoEnrollUserForCollaboration();
            await WaitUntilAsync(() => !connection.IsCollaborationAutoEnrolmentStarted);
            Assert.False(enrolledAgain);
        }

        [Fact]
        public async Task RetryFetchesTheUserAgainAndDisconnectingClearsIt()
        {
            var org = await Session.ConnectNewUserAsync();
            var (collaboration, _) = await InitAsync();
            await collaboration.UpdateRegIdForCollabUserAsync("registration-1");
            var result = Error.UnknownGeneric;
            // A fresh view model is used for the retry; result stays UnknownGeneric unless one of
            // its callbacks runs.
            collaboration = Screen.Attach(new CollaborationViewModel(() => result = Error.Ok, error => result = error));

            await collaboration.RetryAsync();

            Assert.Equal(Error.Ok, result);
            Assert.False(string.IsNullOrEmpty(collaboration.FinalUserAttributeModel.KmsKey));
            // After the retry the registration id set above is no longer there: RegID comes back
            // empty.
            Assert.Equal("", collaboration.FinalUserAttributeModel.RegID);

            var userId = OrganizationConnection.Instance.User.UserId;
            await OrganizationConnection.DisconnectAsync();
            // The stored row is matched on the lower-cased organization code.
            var code = org.Code.ToLower();
            var cleared = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x => x.OrgCode == code && x.UserID == userId);
            // Disconnecting is expected to blank the KMS key and reset the auto-enrol-tried flag
            // on the stored row.
            Assert.Equal(("", false), (cleared.KmsKey, cleared.IsAutoEnrollForCollabTried));
        }

        [Fact]
        public async Task InitialisationFailsOfflineAndWhereCollaborationIsNotSetUp()
        {
            await Session.ConnectNewUserAsync();
            // Offline, initialisation is expected to report CannotConnect, and connectivity is
            // restored in finally.
            StandInConnectivity.Connected = false;
            try
            {
                Assert.Equal(Error.CannotConnect, (await InitAsync()).Result);
            }
            finally
            {
                StandInConnectivity.Connected = true;
            }

            // The init-completed flag is set even when initialisation failed.
            Assert.True(OrganizationConnection.Instance.IsCollabInitCompleted);

            // NORTH has no collaboration set up, so initialisation is expected to report
            // CollaborationLoadError.
            await Session.ConnectNewUserAsync("NORTH");
            Assert.Equal(Error.CollaborationLoadError, (await InitAsync()).Result);
            Assert.True(OrganizationConnection.Instance.IsCollabInitCompleted);
        }

        // The collaboration screen: its view model initialises when the screen opens.
        private static async Task<(CollaborationViewModel ViewModel, Error Result)> InitAsync()
        {
            // UnknownGeneric is what the caller gets if initialisation calls neither callback.
            var result = Error.UnknownGeneric;
            var collaboration = Screen.Attach(new CollaborationViewModel(() => result = Error.Ok, error => result = error));
            await collaboration.InitAsync();
            return (collaboration, result);
        }

        /// <summary>
        /// Unlike AlertSession.OpenHome, the screen is only attached, not created or resumed, and
        /// no earlier screen is paused; the last argument is the auto-enrol action.
        /// </summary>
        private static HomeViewModel OpenHome(Action autoEnrol)
        {
            return Screen.Attach(new HomeViewModel(() => { }, (e, b) => { }, () => { }, () => { }, () => { }, autoEnrol));
        }

        private static async Task WaitUntilAsync(Func<bool> condition)
        {
            // The condition is checked every 50 ms. The assertion fails once 10000 ms of delays
            // have been counted, so a condition that never holds fails the test after about 10 s.
            for (var waited = 0; !condition(); waited += 50)
            {
                Assert.True(waited < 10000, "Waited 10 s.");
                await Task.Delay(50);
            }
        }
    }
}
