/*
 * Email verification steps: await a VerifiedEmail, verify now, pause, cancel, or send another
 * email.
 */
using GarvaRel.Shared.Model;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Registration
{
    public interface IEmailVerifier
    {
        Task<VerifiedEmail> Verify();
        void VerifyNow();
        void Cancel();
        void Pause();
        Task SendAnotherEmailAsync();
    }
}
