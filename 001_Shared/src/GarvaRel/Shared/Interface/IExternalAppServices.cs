/*
 * Platform actions that leave the app: email with an attachment path, opening a URL or messaging
 * client, and a tablet check.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface
{
    public interface IExternalAppServices
    {
        Task SendEmailAsync(Object context, string recipient, string title, string messageBody, string path);
        void OpenUrl(Object context, string urlString);
        bool IsTablet();
        void OpenMessageClient(Object context, string phoneNumber);
    }
}
