using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Controllers;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;

namespace GarvaRel.Tests
{
    // Registers users through the registration screens' view models against the server stand-in, as a person would.
    //   var org = await Session.ConnectNewUserAsync();          // a new user of GARVA (e-mail in its mapped domain), connected
    //   var north = await Session.AddOrganizationAsync("NORTH"); // the same user joins NORTH by its code and switches to it
    public static class Session
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private static int count;

        // A new address in the first domain data.json maps to the organization.
        public static string NewEmail(string orgCode = "GARVA")
        {
            App.Start();
            var domain = App.Server.Organizations.First(o => o.Code == orgCode).MappedDomains.First();
            return $"user{Interlocked.Increment(ref count)}.{Guid.NewGuid().ToString("N").Substring(0, 8)}@{domain}";
        }

        // A new user registers by e-mail (first-time registration, then verification); the mapped domain picks the
        // organization. Leaves the app connected to it (OrganizationConnection.Instance) and returns it.
        public static async Task<Organization> ConnectNewUserAsync(string orgCode = "GARVA", string email = null)
        {
            App.Start();
            if (!LauncherViewModel.IsInitialized)
            {
                await LaunchAsync();
            }
            await OrganizationConnection.DisconnectAsync();
            email = email ?? NewEmail(orgCode);
            await SendVerificationMailAsync(email);
            await OpenVerificationLinkAsync(email);
            await VerifyAndRegisterAsync(email);
            return OrganizationConnection.Instance.Configuration;
        }

        // The connected user's verified e-mail joins another organization by its code and the app switches to it.
        public static async Task<Organization> AddOrganizationAsync(string orgCode = "NORTH")
        {
            var verifiedEmailId = OrganizationConnection.Instance.Configuration.VerifiedEmailId;
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var viewModel = Screen.Attach(new OrganizationRegistrationViewModel(null, verifiedEmailId,
                () => done.TrySetResult(true), () => done.TrySetResult(false)));
            var dialogs = Screen.Dialogs.Count;
            var previous = Screen.Answer;
            Screen.Answer = dialog => 0;
            try
            {
                if (!await viewModel.Register(orgCode) || !await WaitAsync(done.Task, dialogs, "registration by code"))
                {
                    throw new InvalidOperationException("Registration by code failed: " + LastDialog(dialogs));
                }
            }
            finally
            {
                Screen.Answer = previous;
            }
            return OrganizationConnection.Instance.Configuration;
        }

        // What uninstalling and installing the app again leaves: no connection, no organizations, no e-mail addresses.
        public static async Task FreshInstallAsync()
        {
            App.Start();
            await OrganizationConnection.DisconnectAsync();
            if (LauncherViewModel.IsInitialized)
            {
                var dao = DiContainer.Default.Resolve<IDao>();
                await dao.DeleteAll<Organization>();
                await dao.DeleteAll<VerifiedEmail>();
            }
            Settings.Instance.ClearVerifyingEmail();
        }

        // Starts the app as the host does; returns where the launcher navigated:
        // "registration", "home", "switch organization" or "verify e-mail".
        public static async Task<string> LaunchAsync(NativeStartupOptions options = null)
        {
            App.Start();
            var opened = "";
            var launcher = Screen.Attach(new LauncherViewModel(
                () => opened = "registration",
                icon => { },
                () => opened = "home",
                () => opened = "switch organization",
                () => opened = "verify e-mail",
                options ?? new NativeStartupOptions()));
            await launcher.LaunchAsync();
            return opened;
        }

        // First-time registration with the address: the server "mails" the verification link.
        public static async Task SendVerificationMailAsync(string email)
        {
            var opened = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var viewModel = Screen.Attach(new FirstTimeRegistrationViewModel(null, () => { }, e => opened.TrySetResult(e), e => { }));
            var dialogs = Screen.Dialogs.Count;
            viewModel.StartRegistration(email, App.ServerUrl);
            await WaitAsync(opened.Task, dialogs, "the verify e-mail screen");
        }

        // Opens the last verification link mailed to the address, as the user's mail program would.
        public static async Task OpenVerificationLinkAsync(string email)
        {
            var mail = App.Server.Outbox.Last(m => m.To == email.ToLowerInvariant());
            using (var client = new HttpClient())
            {
                (await client.GetAsync(mail.Link)).EnsureSuccessStatusCode();
            }
        }

        // The verify e-mail screen: checks the verification now and registers with the organization the domain maps to.
        public static async Task VerifyAndRegisterAsync(string email)
        {
            var result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var viewModel = Screen.Attach(new VerifyEmailAndRegisterViewModel(null, email));
            var dialogs = Screen.Dialogs.Count;
            viewModel.VerifyAndRegister(() => result.TrySetResult("registered"),
                                        verified => result.TrySetResult("organization code needed"),
                                        interrupted => result.TrySetResult("interrupted: " + interrupted));
            // The app checks again each time it comes back to the front (VerifyNow); the verifier reads its
            // registration key from the database in the background, so one early check may find none yet.
            var outcome = await WaitAsync(result.Task, dialogs, "registration", viewModel.VerifyNow);
            if (outcome != "registered")
            {
                throw new InvalidOperationException($"Registration of {email}: {outcome}. {LastDialog(dialogs)}");
            }
        }

        // Waits for the screen's callback; an error dialog (any but the switch confirmation and the prompt a new
        // organization's configuration brings) ends the wait at once.
        private static async Task<T> WaitAsync<T>(Task<T> task, int dialogsBefore, string what, Action poll = null)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!task.IsCompleted)
            {
                bool error;
                lock (Screen.Dialogs)
                {
                    error = Screen.Dialogs.Skip(dialogsBefore).Any(d => !(d is SwitchOrganizationDialogModel)
                                                                        && d.Title != Res.strings.location_access_sending_with_alert_response_title);
                }
                if (error || DateTime.UtcNow > deadline)
                {
                    throw new InvalidOperationException($"No {what}. {LastDialog(dialogsBefore)}");
                }
                poll?.Invoke();
                await Task.WhenAny(task, Task.Delay(100));
            }
            return await task;
        }

        private static string LastDialog(int dialogsBefore)
        {
            lock (Screen.Dialogs)
            {
                var shown = Screen.Dialogs.Skip(dialogsBefore).ToList();
                return shown.Count == 0 ? "No dialog shown." : "Dialogs: " + string.Join(" / ", shown.Select(d => d.Title + ": " + d.Message));
            }
        }
    }
}
