/*
 * Keeps every stored organization, loaded through the DAO resolved from the DI container, together
 * with a current position into that list. The constructor starts the load on a background task;
 * once it finishes, the view model recomputes the title and arrow-button flags and then calls the
 * refresh callback. The arrow and delete handlers follow the same order of updating the derived
 * properties before refreshing, so views read values that are already current.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static GarvaRel.Shared.Services.AuthService.UserAuthenticationService;

namespace GarvaRel.Shared.ViewModel
{
    public class OrganizationInfoViewModel : ViewModel
    {
        private Organization[] Organizations;
        public int position = 0;

        //action to use to refresh View
        private Action RefreshView;

        public OrganizationInfoViewModel(int initPos, Action refreshViews)
        {
            position = initPos;
            RefreshView = refreshViews;

            //run organization list load and refresh views
            Task.Run(async () =>
            {
                await LoadOrgList();
                RefreshData();
                RefreshView(); //run this action when tasks are done
            });
        }

        public Organization Organization
        {
            get { return Organizations[position]; }
        }

        public String ActionBarTitle { get; private set; }
        public Boolean ActionBarButtonUpEnabled { get; private set; } = false;
        public Boolean ActionBarButtonDownEnabled { get; private set; } = false;

        public void DownArrowButtonClicked()
        {
            position++;
            RefreshData();
            RefreshView.Invoke();
        }

        public void UpArrowButtonClicked()
        {
            position--;
            RefreshData();
            RefreshView.Invoke();
        }

        public async Task DeleteConfirmed()
        {
            await LoadOrgList();
            // After the reload, position is clamped to the last index. With 3 organizations and
            // position 3, it becomes 2; with none left, it becomes -1 and the method returns
            // without refreshing.
            position = Math.Min(position, Organizations.Length - 1);
            if (position < 0)
            {
                return;
            }
            RefreshData();
            RefreshView.Invoke();
        }

        private void RefreshData()
        {
            //refresh button states
            ActionBarButtonUpEnabled = (position == 0) ? false : true;
            // With 4 organizations, position 0 disables only the up button and position 3 disables
            // only the down button; with a single organization, both are disabled.
            ActionBarButtonDownEnabled = (position == Organizations.Length - 1) ? false : true;

            //refresh title
            ActionBarTitle = Organization.Name;
        }

        private async Task LoadOrgList()
        {
            IDao dao = DiContainer.Default.Resolve<IDao>();
            Logger.Info("Loading Organizations List");
            var loadedOrganizations = await dao.LoadAll<Organization>();
            Organizations = loadedOrganizations.ToArray();
        }
    }
}
