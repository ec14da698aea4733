using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarvaRel.Shared.ViewModel
{
    /// <summary>
    /// Builds a single-section navigation menu whose entries depend on the organization's features
    /// and on platform flags.
    /// </summary>
    public class NavigationMenuViewModel : ViewModel
    {
        // this represents operational area of menus, useful to identify
        //group of menus it is using.
        private MenuSection[] Menus;

        // Define functions that can reqire invoke from view model 
        public delegate void EmailSender(String recipient, String title, String messageBody, String path);
        public delegate void SelfService(String url);
        public delegate void ShowFaq();
        public delegate void TermsOfUse(String url);

        // private parameters saved from constructor
        private Action organizationAction;
        private Action organizationSectionAction;
        public Action switchOrganization;
        private ShowFaq faqAction;
        private EmailSender sendfeedbackAction;
        private EmailSender sendAdminLogAction;
        private Action aboutUsAction;
        private TermsOfUse termOfUseAction;
        private Action toolsAndFeedbackAction;
        private Action alertPublishingAction;
        private Action openScenarioListAction;
        private Action openPairedDeviceAction;
        private Action logoutAction;
        private Action openMapAction;
        private Action openMyProfileAction;
        private Action openSubscriptionsAction;
        public int GetTotalNumberOfEntries()
        {
            // Counts section headers plus their entries. One section with 9 entries gives 10.
            return Menus.Length + Menus.Sum(m => m.Menus.Length);
        }

        /// <summary>
        /// Positions follow the flattened order: each header, then its entries. Position 0 is the
        /// header and 1 is the first entry. An out-of-range position gives null.
        /// </summary>
        public MenuEntry GetMenuByPosition(int pos)
        {
            var i = 0;

            foreach (var menu in Menus)
            {
                if (i == pos)
                {
                    return menu;
                }
                i++;

                foreach (var submenu in menu.Menus)
                {
                    if (i == pos)
                    {
                        return submenu;
                    }
                    i++;
                }
            }

            return null;
        }

        public int GetNumOfSection()
        {
            return Menus.Length;
        }


        public int GetNumOfMenusInSection(int sectionNum)
        {
            // An invalid section number throws instead of returning null.
            return Menus[sectionNum].Menus.Length;
        }

        public MenuSection GetSection(int sectionNum)
        {
            return Menus[sectionNum];
        }

        public MenuEntry GetMenuInSection(int sectionNum, int menuIndex)
        {
            return Menus[sectionNum].Menus[menuIndex];
        }

        public bool IsSectionEntry(int pos)
        {
            MenuEntry entry = GetMenuByPosition(pos);

            // A position with no entry counts as not a header.
            return (null != entry) && (entry.Type == MenuType.SectionHeader);
        }

        /// <summary>
        ///  constructor
        /// </summary> 
        /// <param name="organizationAction">  
        /// switch organization action, which is used in case of multiple organization configured and user need to 
        /// change organization... 
        /// <param name="alertPublishingAction">  
        /// Alert Publishing feature, which provides owner to publish alerts on designated organizations
        /// <param name="faqAction">  
        /// Open faq option  
        /// <param name="sendfeedbackAction">  
        /// allow user to send email feedback about current app. 
        /// <param name="sendAdminLogAction">  
        /// allow user to send admin log if any 
        /// <param name="aboutUsAction">  
        /// show about us section 
        /// <param name="termOfUseAction">  
        /// provide option to show term of use. 
        /// <param name="toolsAndFeedbackAction ">  
        /// allow user to send tools feedback via email. 
        /// <param name="openScenarioListAction">  
        /// allow user to open scenario list page.
        /// <param name="logoutAction">  
        /// allow user to logout from app.
        /// <param name="openMapAction">  
        /// allow user to open map page.
        public NavigationMenuViewModel(Action organizationAction, Action organizationSectionAction,
            Action switchOrganization, ShowFaq faqAction, EmailSender sendfeedbackAction,
            EmailSender sendAdminLogAction, Action aboutUsAction, TermsOfUse termOfUseAction,
            Action toolsAndFeedbackAction, Action alertPublishingAction, Action openScenarioListAction, 
            Action openPairedDeviceAction, Action logoutAction, Action openMapAction, Action openMyProfileAction, 
            Action openSubscriptionsAction = null)
        {
            // action parameters 
            this.organizationAction = organizationAction;
            this.organizationSectionAction = organizationSectionAction;
            this.switchOrganization = switchOrganization;
            this.faqAction = faqAction;
            this.sendfeedbackAction = sendfeedbackAction;
            this.sendAdminLogAction = sendAdminLogAction;
            this.aboutUsAction = aboutUsAction;
            this.termOfUseAction = termOfUseAction;
            this.toolsAndFeedbackAction = toolsAndFeedbackAction;
            this.alertPublishingAction = alertPublishingAction;
            this.openScenarioListAction = openScenarioListAction;
            this.openPairedDeviceAction = openPairedDeviceAction;
            this.logoutAction = logoutAction;
            this.openMapAction = openMapAction;
            this.openMyProfileAction = openMyProfileAction;
            this.openSubscriptionsAction = openSubscriptionsAction;

            // generate menus
            BuildMenus();
        }


        // build actual menu configurations
        private void BuildMenus()
        {
            // Each menu item is part of one section, if it is not in proper section, 
            // this will lead to unexpected behavior.
            List<MenuEntry> entries = new List<MenuEntry>();


            // My Organiztions
            entries.Add(new OrganizationMenuEntry(organizationAction));

            // Alert publishing is enabled only when publishing is enabled and user is Operator.
            if (OrganizationConnection.Instance.Configuration.IsPublishingEnabled && GarvaRel.Shared.Utils.OrganizationConnection.Instance.User.IsOperator)
            {
                entries.Add(new MenuEntry(Res.strings.alert_publishing, alertPublishingAction, Res.accessibility.menu_alert_publish_auto));
            }

            //Paired device
            if (IsEmergencyEnabled() && PlatformFeaturesExtensions.EnablePersonalAlertButtonMenu())
            {
                entries.Add(new MenuEntry(Res.strings.paired_device,
                    () =>
                    {
                        openPairedDeviceAction();
                    }, Res.accessibility.menu_paired_device_auto));
            }

            //MyProfile
            if (IsMyProfileEnabled)
            {
                entries.Add(new MenuEntry(Res.strings.my_profile,
                    () =>
                    {
                        openMyProfileAction();
                    }, Res.accessibility.menu_my_profile_auto));
            }

            //subscriptions
            if (IsMyProfileEnabled && openSubscriptionsAction != null)
            {
                // Subscriptions need My Profile and a supplied callback. The null default hides
                // the entry.
                entries.Add(new MenuEntry(Res.strings.subscriptions,
                    () =>
                    {
                        openSubscriptionsAction();
                    }, Res.accessibility.menu_subscriptions_auto));
            }

            //Map
            if (IsMapEnabled)
            {
                entries.Add(new MenuEntry(Res.strings.map, openMapAction, Res.accessibility.menu_map));
            }

            //FAQ
            entries.Add(new MenuEntry(Res.strings.faqs, () => { faqAction(); }, Res.accessibility.menu_faqs_auto));

            //Send feedback
            entries.Add(new MenuEntry(
                Res.strings.send_feedback,
                () =>
                {
                    // Sends an empty body with no attachment.
                    sendfeedbackAction(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.DebugEmailAddress, Res.strings.send_feedback_subject, "", null);

                }, Res.accessibility.menu_send_feedback_auto));


            //Send admin log
            entries.Add(new MenuEntry(
                Res.strings.send_admin_log,
                async () =>
                {
                    // The log file is written first so its path can be attached. As an Action this
                    // lambda is async void, so the click returns before the email is prepared.
                    string path = await FileLogger.SaveLogInPath();
                    sendAdminLogAction(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.DebugEmailAddress, Res.strings.admin_log_email_subject + Res.strings.version + ": " + GarvaRel.Shared.Utils.Settings.Instance.VersionAndBuild,
                    Res.strings.admin_log_email_message, path);
                }, Res.accessibility.menu_send_admin_log_auto));

            //About us
            entries.Add(new MenuEntry(Res.strings.about_us, aboutUsAction, Res.accessibility.menu_about_us_auto));

            //Term of use
            entries.Add(new MenuEntry(
               Res.strings.terms_of_use,
               () => { termOfUseAction("http://legal.example/solution-license-agreement.html"); }, Res.accessibility.menu_terms_of_use_auto));

            //Logout
            if (IsLogOutMenuEnabled)
            {
                entries.Add(new MenuEntry(
                  Res.strings.menu_user_logout, () => { logoutAction(); }, Res.accessibility.menu_logout));
            }
            // Every entry goes into this one section. BuildMenus requires
            // OrganizationConnection.Instance to be set. organizationSectionAction runs for the
            // header.
            MenuSection myOrganiationMenu = new MenuSection(Res.strings.my_organization, entries.ToArray(), organizationSectionAction);
            // Replaces the whole array, so earlier entries are dropped.
            Menus = new MenuSection[] { myOrganiationMenu };
        }

        public void RefreshMenus()
        {
            // Rebuilding re-reads the feature flags. Update then refreshes OrganizationMenuEntry;
            // other entries ignore it.
            BuildMenus();
            foreach (MenuSection section in Menus)
            {
                foreach (var m in section.Menus)
                {
                    m.Update();
                }
            }
        }

        public async void PublishingButtonClick(string orgCode, System.Action openScenariosList, Action<ErrorManagement.Error> onError)
        {   
            GarvaRel.Shared.Services.AuthService.UserAuthenticationService userAuthService = new GarvaRel.Shared.Services.AuthService.UserAuthenticationService();
            // Authentication runs only if needed. Only success opens the scenario list, and any
            // other error goes to onError.
            var serverError = await userAuthService.PerformAuthenticationIfNeededAsync(orgCode, CheckBiometricUserPrefAsync, CheckFallbackAuthenticationPrefAsync, true);
            if (serverError == ErrorManagement.Error.IWSAPIAuthenticationSuccess)
            {
                openScenariosList?.Invoke();
            }
            else
            {
                onError?.Invoke(serverError);
            }
        }

        private bool IsEmergencyEnabled()
        {
            return OrganizationConnection.Instance != null && OrganizationConnection.Instance.Configuration.IsEmergencyEnabled;
        }


        public bool IsLogOutMenuEnabled
        {
            get { return OrganizationConnection.Instance != null && OrganizationConnection.Instance.IsLogOutFeatureEnabled;}
        }

        public bool IsMapEnabled
        {
            get
            {
                // The map needs both platform support and the organization flag. This getter does
                // not guard against a missing connection.
                return PlatformFeaturesExtensions.IsMapFeatureEnabled() && OrganizationConnection.Instance.Configuration.IsMapEnabled;
            }
        }

        public bool IsMyProfileEnabled
        {
            get
            {
                return OrganizationConnection.Instance != null && OrganizationConnection.Instance.Configuration.IsMyProfileSupported && PlatformFeaturesExtensions.IsMyProfileEnabled();
            }
        }
    }

    /// <summary>
    /// This represents section that has menu entries.
    /// e.g. "My Organizations' this act as grouping container 
    /// </summary>
    public class MenuSection : MenuEntry
    {
        public MenuEntry[] Menus { get; set; }

        /// <summary>
        /// constructor
        /// </summary> 
        /// <param name="title">  
        /// Title of section menu 
        /// <param name="menus">  
        /// menu entries related to section 
        /// <param name="action">  
        /// action which handled by section 
        public MenuSection(string title, MenuEntry[] menus, Action action = null)
            : base(title, action)
        {
            Menus = menus;
            // Set after the base constructor, which sets Simple.
            Type = MenuType.SectionHeader;
        }
    }

    /// <summary>
    ///  This act as main container for singe menu item, this is just view model
    ///  convert to actual menu item in each platform. 
    ///  This class is cornerstone for navigation menu. 
    /// </summary>
    public class MenuEntry
    {
        public MenuType Type { get; set; }

        public Action Action { get; set; }

        public String Title { get; set; }
        public string AccessibilityString { get; set; }

        //default implementation for sub class it does nothing unless required to do so. 
        public virtual void Update()
        {

        }

        /// <summary>
        /// constructor
        /// </summary> 
        /// <param name="title">  
        /// Title of menu 
        /// <param name="action">  
        /// action which menu does
        public MenuEntry(String title, Action action, string automationid = "")
        {
            Title = title;
            Action = action;
            Type = MenuType.Simple;
            AccessibilityString = automationid;
        }
    }

    public class OrganizationMenuEntry : MenuEntry
    {
        public String Features { get; private set; }
        /// <summary>
        /// Read live from the current connection on every access, so it follows organization
        /// switches.
        /// </summary>
        public GarvaRel.Shared.Model.OrganizationIcon OrganizationLogo { get => GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.Icon; }

        public OrganizationMenuEntry(Action action) : base(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.Name, action)
        {
            // Set after the base constructor, which sets Simple. Update fills the title and the
            // features.
            Type = MenuType.Organization;
            Update();
        }

        public override void Update()
        {
            Title = GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.Name;

            // Always starts with alerts, then appends each enabled feature after ", ". With map
            // and reports on, the result reads as alerts, map, reports.
            StringBuilder featureString = new StringBuilder(Res.strings.alerts);
            featureString.Append(GarvaRel.Shared.Utils.PlatformFeaturesExtensions.IsMapFeatureEnabled() && GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.IsMapEnabled ? ", " + Res.strings.map : "");
            featureString.Append(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.IsEmergencyEnabled ? ", " + Res.strings.emergencies : "");
            featureString.Append(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.IsReportsEnabled ? ", " + Res.strings.reports : "");
            featureString.Append(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.IsCheckInEnabled ? ", " + Res.strings.check_in : "");
            featureString.Append(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.IsTrackMeEnabled ? ", " + Res.strings.track_me : "");
            featureString.Append(GarvaRel.Shared.Utils.OrganizationConnection.Instance.Configuration.IsPublishingEnabled ? ", " + Res.strings.alert_publishing : "");

            Features = featureString.ToString();
        }

    }
}
