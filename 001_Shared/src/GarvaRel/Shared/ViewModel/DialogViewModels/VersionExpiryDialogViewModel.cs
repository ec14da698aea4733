/*
 * Checks an app version expiry date. Past the date, it shows an update dialog that either opens
 * the store or ends the app. Fewer than 60 days before it, once the stored reminder date has
 * passed, it shows a reminder that can open the store or snooze for a day. Each action is supplied
 * by the constructor except the snooze.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class VersionExpiryDialogViewModel : ViewModel
    {
        private readonly Action OpenStore;
        private readonly Action TerminateApplication;

        public VersionExpiryDialogViewModel(Action openStore, Action terminateApp)
        {
            OpenStore = openStore;
            TerminateApplication = terminateApp;
        }

        public async Task Show(DateTime expiryDate)
        {
            if (expiryDate < DateTime.Now)
            {
                await PopUpdateNowAlert();
            }
            else
            {
                // TotalDays is truncated toward zero. So 59.9 days becomes 59 and shows the
                // reminder, while 60.5 becomes 60 and does not.
                var days = (int)(expiryDate - DateTime.Now).TotalDays;
                // The reminder appears only after the snooze date stored in Settings has passed.
                if (Settings.Instance.VersionExpiryRemindMeDate < DateTime.Now && days < 60)
                {
                    await PopVersionUpdateAlert(expiryDate);
                }
            }
        }

        private async Task PopVersionUpdateAlert(DateTime expiry)
        {
            ILocalize localize = DiContainer.Default.Resolve<ILocalize>();
            var answer = await ShowDialogAsync(
                Res.strings.expiration_alert_title,
                string.Format(Res.strings.expiration_alert_message, localize.FormatUtcDate(expiry)),
                new[] { Res.strings.expiration_alert_upgrade_label, Res.strings.expiration_alert_remind_me_later_label },
                SnoozReminder);
            // Result 1 opens the store, and results 0 and 101 snooze. Any other value throws
            // NotSupportedException.
            switch (answer)
            {
                case 1:
                    OpenStore();
                    break;
                case 0:
                case 101:
                    SnoozReminder();
                    break;
                default:
                    throw new NotSupportedException("Unexpected result from Version Update Dialog.");
            }
        }

        private async Task PopUpdateNowAlert()
        {
            var index = await ShowDialogAsync(
                Res.strings.version_expired_title,
                Res.strings.version_expired_message, 
                new[] { Res.strings.expiration_alert_upgrade_label },
                TerminateApplication);
            // Result 0 opens the store, and 101 ends the application. Any other value throws.
            switch (index)
            {
                case 0:
                    OpenStore();
                    break;
                case 101:
                    TerminateApplication();
                    break;
                default:
                    throw new NotSupportedException("Unexpected result from Update Now Dialog.");
            }
        }

        /// <summary>
        /// Moves the next reminder to one day from now. It is also given to ShowDialogAsync as the
        /// dialog's callback.
        /// </summary>
        private Action SnoozReminder = () =>
        {
            Settings.Instance.VersionExpiryRemindMeDate = DateTime.Now.AddDays(1);
        };
    }
}
