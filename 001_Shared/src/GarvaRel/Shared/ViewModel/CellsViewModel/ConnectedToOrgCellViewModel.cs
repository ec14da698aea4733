/*
 * Exposes the current organization's name and icon for a cell, using the configuration reference
 * that was captured when the instance was created.
 */
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class ConnectedToOrgCellViewModel
    {
        public ConnectedToOrgCellViewModel() {}
        
        /// <summary>
        /// The reference is read once at construction, so if the connection's Configuration is
        /// replaced later, this instance does not see the change.
        /// </summary>
        private readonly Organization organization = OrganizationConnection.Instance.Configuration;

        public string OrganizationName
        {
            get
            {
                // A null configuration gives an empty name, not null.
                if (organization == null) return string.Empty;
                return organization.Name;
            }
        }

        public OrganizationIcon OrgIcon
        {
            get
            {
                // The icon is returned only while the connection reports IsConnected; otherwise
                // the result is null.
                if (OrganizationConnection.IsConnected)
                {
                    return organization.Icon;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
