// The host app's part, and no more: registers the implementations, points the settings at the server, starts the launcher.
// Usage: dotnet run --project example -- [server-url] [working-folder]
using System;
using System.IO;
using System.Threading.Tasks;
using GarvaRel.Shared.Controllers;
using GarvaRel.Shared.Utils;
using GarvaRel.Stubs.Platform;

namespace GarvaRel.Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var serverUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
            var workingFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "garvarel-data");
            PlatformRegistration.Register(workingFolder);
            Settings.Instance.PssUrl = serverUrl;
            LauncherViewModel.AppStart = true;

            var launcher = Screen.Attach(new LauncherViewModel(
                () => Console.WriteLine("[navigate] first-time registration"),
                iconPath => Console.WriteLine("[navigate] connecting to organization " + iconPath),
                () => Console.WriteLine("[navigate] home"),
                () => Console.WriteLine("[navigate] switch organization"),
                () => Console.WriteLine("[navigate] verify e-mail"),
                new NativeStartupOptions()));
            await launcher.LaunchAsync();
            return 0;
        }
    }
}
