/*
 * Platform environment services: working folder paths, console output, platform code, name and
 * manufacturer, a debug flag, OAuth and smart-card login, and a check for whether the screen needs
 * a refresh.
 */
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Screens;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Interface
{
    public interface IEnvironment
    {
        /// <summary>
        /// Maps string keys to AutomationEmailVerifier.UserAndDevice entries and exposes only a
        /// getter.
        /// </summary>
        Dictionary<string,AutomationEmailVerifier.UserAndDevice> EmailHashes { get; }

        String WorkingFolderPath();
        String WorkingDocumentsPath();
        Boolean IsRefreshScreenRequired();
        void WriteToConsole(string value);
        String PlatformCode();
        String PlatformName();
        void OAuthLogin(CustomOAuth2Authenticator authenticator);
        Boolean IsDEBUG { get; }
        Task SmartCardAuthenticationAsync(Uri uri);
        string Manufacturer();
	}
}
