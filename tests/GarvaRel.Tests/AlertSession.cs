using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;

namespace GarvaRel.Tests
{
    // Alerts for the connected user: published on the server stand-in, and the home screen that shows them.
    //   var home = AlertSession.OpenHome();                      // the home screen, resumed
    //   var published = AlertSession.Publish("Title");           // a new alert to the connected user only
    //   var alert = await AlertSession.WaitForAlertAsync(home, published.Title);
    public static class AlertSession
    {
        /// <summary>
        /// One limit for every wait in the tests.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// First throws if the connected user is not on the server.
        /// </summary>
        public static User CurrentUser => App.Server.Users.First(u => u.UserId == OrganizationConnection.Instance.User.UserId);

        // Publishes an alert of the connected user's organization to that user alone; attachments as (file name, MIME type, text).
        public static AlertMessage Publish(string title, int[] options = null, params (string, string, string)[] attachments)
        {
            var user = CurrentUser;
            var alert = App.Server.AddAlert(new AlertMessage
            {
                OrgCode = user.OrgCode,
                Title = title,
                Body = "Body of " + title,
                ResponseOptions = (options ?? new int[0]).Select(o => new ResponseOptionData { OptionId = o, ResponseText = "Option " + o }).ToList(),
                Attachments = attachments.Select(a => new AttachmentData { Filename = a.Item1, MimeType = a.Item2, Text = a.Item3 }).ToList()
            });
            // Delivered to the connected user alone, so other users never see it.
            App.Server.DeliverAlert(alert, new[] { user });
            return alert;
        }

        private static HomeViewModel openHome;

        // The home screen as the host shows it after connecting: created, then resumed. OnNewDataReady is left to the test.
        // One home screen at a time: the one opened before is paused and stops listening.
        public static HomeViewModel OpenHome(Action<IEvent, bool> openDetailView = null)
        {
            // The earlier home screen is paused and stops listening, so it no longer reacts to
            // later data.
            openHome?.OnPause();
            openHome?.StopListeningToVersionExpiery();
            openHome = Screen.Attach(new HomeViewModel(null, openDetailView ?? ((e, api) => { }), () => { }, () => { }, () => { }));
            openHome.OnCreate();
            openHome.OnResume();
            return openHome;
        }

        // Waits until the home list shows an alert with the title: the poller fetches at once after connecting; an alert
        // published later is fetched by pulling the list to refresh.
        public static async Task<Alert> WaitForAlertAsync(HomeViewModel home, string title)
        {
            // Refreshes only when the connection does not already hold the alert.
            if (!OrganizationConnection.Instance.Events.All.OfType<Alert>().Any(a => a.Title == title))
            {
                home.RefreshEvents(() => { }, () => { });
            }
            var shown = await WaitForAsync(home, list => list.OfType<Alert>().FirstOrDefault(a => a.Title == title));
            return shown ?? throw new TimeoutException($"No alert \"{title}\" on home within {Timeout.TotalSeconds} s.");
        }

        // Waits until the home list satisfies the condition; returns what it found, or default after the timeout.
        public static async Task<T> WaitForAsync<T>(HomeViewModel home, Func<List<IEvent>, T> find)
        {
            // Continuations run asynchronously so the awaiting test does not resume inline inside
            // Check, on the thread that raised OnNewDataReady.
            var found = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Check()
            {
                var result = find(home.GetEventList());
                // A default result (null, 0, false) counts as not found, so find must return a
                // non-default value to succeed.
                if (!EqualityComparer<T>.Default.Equals(result, default))
                {
                    found.TrySetResult(result);
                }
            }
            // The handler is set before ReloadList so a notification raised by the reload itself
            // is seen.
            home.OnNewDataReady = Check;
            home.ReloadList();
            await Task.WhenAny(found.Task, Task.Delay(Timeout));
            // Cleared so later updates do not call into a finished wait.
            home.OnNewDataReady = null;
            return found.Task.IsCompleted ? found.Task.Result : default;
        }

        // Waits until a dialog is shown after the first `before` ones, and returns it.
        public static async Task<IDialogModel> WaitForDialogAsync(int before)
        {
            var waited = TimeSpan.Zero;
            while (waited < Timeout)
            {
                // Count and index are read under one lock on the list, so both see the same state.
                lock (Screen.Dialogs)
                {
                    if (Screen.Dialogs.Count > before)
                    {
                        // Returns the first dialog after before, not the latest one.
                        return Screen.Dialogs[before];
                    }
                }
                await Task.Delay(50);
                // Only the delays are counted, so the real wait can run past 20 s.
                waited += TimeSpan.FromMilliseconds(50);
            }
            throw new TimeoutException($"No dialog within {Timeout.TotalSeconds} s.");
        }

        // Runs a screen action that reports back through a callback, and waits for the callback.
        public static async Task<T> WaitForCallbackAsync<T>(Action<Action<T>> start, string what)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult ignores any callback after the first.
            start(value => done.TrySetResult(value));
            if (await Task.WhenAny(done.Task, Task.Delay(Timeout)) != done.Task)
            {
                throw new TimeoutException($"Waited {Timeout.TotalSeconds} s for {what}.");
            }
            return done.Task.Result;
        }
    }
}
