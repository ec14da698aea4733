/*
 * Gathers the launch state into one object. CreateAsync reads the stored active organization id
 * from Settings and looks that organization up through IDao. It tests whether any VerifiedEmail
 * row exists, copies the click flags from the native host and copies LauncherViewModel's static
 * AppStart. ToString puts all six values on one line.
 */
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Controllers
{
    public class StartupOptions
    {
        public int ActiveOrganizationId { get; set; }
        public bool WasConnected { get; set; }
        public bool HasVerifiedEmail { get; set; }
        public bool EmailClicked { get; set; }
        public bool NotificationClicked { get; set; }
        public bool AppStart { get; set; }

        public static async Task<StartupOptions> CreateAsync(NativeStartupOptions nativeStartupOptions)
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            var activeOrganizationId = Settings.Instance.ActiveOrganizationId;
            // An id of 0 skips the query. A nonzero id whose row is gone gives WasConnected false,
            // while ActiveOrganizationId still holds that id.
            var activeOrganization = activeOrganizationId == 0 ? null : await dao.Find<Organization>(o => o.Id == activeOrganizationId);
            var verifiedEmails = await dao.LoadAll<VerifiedEmail>();
            // A null NativeStartupOptions counts as neither an e-mail click nor a notification
            // click.
            return new StartupOptions
            {
                ActiveOrganizationId = activeOrganizationId,
                WasConnected = activeOrganization != null,
                HasVerifiedEmail = verifiedEmails.Any(),
                EmailClicked = nativeStartupOptions?.EmailClicked ?? false,
                NotificationClicked = nativeStartupOptions?.NotificationClicked ?? false,
                AppStart = LauncherViewModel.AppStart
            };
        }

        public override string ToString()
        {
            return string.Format("[StartupOptions: ActiveOrganizationId={0}, WasConnected={1}, HasVerifiedEmail={2}, EmailClicked={3}, NotificationClicked={4}, AppStart={5}]",
                                 ActiveOrganizationId, WasConnected, HasVerifiedEmail, EmailClicked, NotificationClicked, AppStart);
        }
    }
}
