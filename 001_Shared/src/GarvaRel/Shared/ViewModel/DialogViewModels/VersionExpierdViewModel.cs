/*
 * A one-button dialog using the version-expired title, message and upgrade label, with the last
 * two base arguments passed as null.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class VersionExpierdViewModel : OneButtonDialogViewModel
    {
        public VersionExpierdViewModel() : base(Res.strings.version_expired_title, Res.strings.version_expired_message, Res.strings.expiration_alert_upgrade_label, null, null)
        {
        }
    }
}
