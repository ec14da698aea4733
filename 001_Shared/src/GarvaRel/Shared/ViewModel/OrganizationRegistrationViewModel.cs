/*
 * Registers the verified email with an organization identified by a code, asking first for
 * confirmation if an organization connection already exists. After the email record is loaded and
 * the trimmed code is validated, a cancellable busy indicator is shown. The code then reconnects
 * to an organization already registered for that email with the same code, or registers a new one.
 * A current connection is dropped before switching, unless it is already the target. The outcome
 * goes to onRegistered or onCancelSwitch, and Cancel trips the shared token source, which Register
 * replaces after a cancellation.
 */
using GarvaRel.Shared.ViewModel.Registration;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using Res;

namespace GarvaRel.Shared.ViewModel
{
    public class OrganizationRegistrationViewModel : RegistrationViewModel
    {
        private readonly int verifiedEmailId;
        /// <summary>
        /// Not readonly because Register swaps in a new source after a cancellation, since a
        /// cancelled source stays cancelled.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private readonly Action onRegistered;
        private readonly Action onCancelSwitch;

        public string DefaultOrgToken
        {
            get { return ""; }
        }

        public OrganizationRegistrationViewModel(object context, int verifiedEmailId, Action onRegistered,Action onCancelSwitch) : base(context)
        {
            this.onCancelSwitch = onCancelSwitch;
            this.onRegistered = onRegistered;
            this.verifiedEmailId = verifiedEmailId;
            tokenSource = new CancellationTokenSource();
        }

        private async Task<bool> DisconnectBeforeSwitch(Organization newOrganization)
        {
            await OrganizationConnection.DisconnectAsync();
            return true;
        }

        private async Task<bool> ConnectToExistingOrganization(Organization registeredOrg)
        {
            Logger.Info("User entered code for an organization that is already registered.");
            if (OrganizationConnection.IsConnected)
            {
                // Already connected to the same organization id: nothing is done, and the result
                // counts as success.
                if (OrganizationConnection.Instance.Configuration.Id == registeredOrg.Id)
                {
                    return true;
                }

                if (!await DisconnectBeforeSwitch(registeredOrg))
                {
                    return false;
                }
            }

            // Login gets a default token, so Cancel does not interrupt this path.
            await registeredOrg.Login(null, default(CancellationToken));
            await OrganizationConnection.ConnectAsync(registeredOrg);
            return true;
        }

        private async Task<bool> ConnectToNewOrganization(VerifiedEmail verifiedEmail, string organizationCode, CancellationToken token)
        {
            // Registration happens before any disconnect, so if it throws, the current connection
            // is left in place.
            var org = await Organization.RegisterAsync(verifiedEmail, organizationCode, token);
            if (OrganizationConnection.IsConnected)
            {
                if (!await DisconnectBeforeSwitch(org))
                {
                    // On a reported disconnect failure, the stored RemotePssUrl setting is
                    // cleared.
                    Settings.Instance.RemotePssUrl = "";
                    return false;
                }
            }

            await OrganizationConnection.ConnectAsync(org);
            return true;
        }

        private async Task RegisterAsync(string organizationCode, VerifiedEmail verifiedEmail)
        {
            var token = tokenSource.Token;
            bool isOrgRegistered;

            Organization registeredOrg = await GetIfRegisteredToOrganization(verifiedEmail, organizationCode);
            if (registeredOrg != null)
            {
                isOrgRegistered = await ConnectToExistingOrganization(registeredOrg);
            }
            else
            {
                isOrgRegistered = await ConnectToNewOrganization(verifiedEmail, organizationCode, token);
            }

            // A false result routes to onCancelSwitch rather than raising an error.
            if (isOrgRegistered)
            {
                onRegistered.Invoke();
            }
            else
            {
                onCancelSwitch.Invoke();
            }
        }

        private async Task RegisterAsync(string organizationCode)
        {
            var verifiedEmail = await DiContainer.Default.Resolve<IDao>().Find<VerifiedEmail>(verifiedEmailId);
            var loggerParams = new LoggerParams();
            loggerParams.WithMessage("Registering Organization").WithParam("c", GetType().Name);
            Logger.Info(loggerParams);
            loggerParams.Clear();

            // Trimming first makes a whitespace-only code count as empty. A null code throws here
            // and ends in Register's generic error handling.
            organizationCode = organizationCode.Trim();
            if (string.IsNullOrEmpty(organizationCode))
            {
                ErrorHandler.Handle(Error.RegistrationEmptyOrgCode);
                return;
            }

            // After either validation error, no callback runs, and Register still returns true,
            // because only exceptions or a declined dialog make it return false.
            if (!TextUtils.ValidateOrgCode(organizationCode))
            {
                ErrorHandler.Handle(Error.InvalidRegistrationOrgCode);
                return;
            }

            // The busy indicator's cancel action is Cancel, which cancels the token used for new
            // registrations; disposing it at the end of the using block removes the indicator.
            using (await CreateBusyIndicator(strings.connecting_to_organization, Cancel))
            {
                await RegisterAsync(organizationCode, verifiedEmail);
            }
        }

        public async Task<bool> Register(string organizationCode)
        {
            try
            {
                // A non-null instance means an organization is set up; declining the switch dialog
                // returns false with nothing changed.
                if((OrganizationConnection.Instance) != null)
                {
                    var dialogModel = new SwitchOrganizationDialogModel(OrganizationConnection.Instance.Configuration.Name, organizationCode);
                    if (await ShowConfirmDialogAsync(dialogModel) == false)
                    {
                        return false;
                    }
                    PairedDeviceViewModel.Instance.ComingFromSwitchFlow = true;
                }
                await RegisterAsync(organizationCode);
                return true;
            }
            catch (OperationCanceledException)
            {
                Logger.Info("User cancelled registration");
                tokenSource = new CancellationTokenSource();
            }
            catch (Exception e)
            {
                // Any other failure is logged and reported as the generic add-organization error,
                // and Register returns false.
                await SendLogErrorHandler.HandleAsync(e, Error.GenericAddOrganizationError);
            }

            return false;
        }

        public void Cancel()
        {
            tokenSource.Cancel();
        }

        private async Task<Organization> GetIfRegisteredToOrganization(VerifiedEmail verifiedEmail, string orgCode)
        {
            try
            {
                // The code comparison ignores case. Single throws on zero or several matches, and
                // like any lookup failure this is caught and turned into null, which leads to
                // registering a new organization.
                var registeredOrg = (await DiContainer.Default.Resolve<IDao>().FindAll<Organization>(x => x.VerifiedEmailId == verifiedEmail.Id)).Single(o => o.Code.Equals(orgCode, StringComparison.OrdinalIgnoreCase));
                return registeredOrg;
            }
            catch(Exception)
            {
                return null;
            }
        }
    }
}
