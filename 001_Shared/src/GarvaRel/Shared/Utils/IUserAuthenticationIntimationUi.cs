/*
 * An authentication dialog and an authentication failure dialog that returns an int.
 */
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    public interface IUserAuthenticationIntimationUi
    {
        Task ShowDialogAsync();
        Task<int> ShowAuthFailureDialogAsync();
    }
}
