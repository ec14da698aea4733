using System;
using System.IO;
using System.Linq;
using GarvaRel.Shared.Utils;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

// The app's state is process-wide (settings, database, connected organization): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaRel.Tests
{
    // Starts the server stand-in on a free 127.0.0.1 port and registers the implementations once per test run,
    // in a fresh working folder, with the settings pointed at the server, as the example host does.
    public static class App
    {
        private static readonly object startLock = new object();
        private static WebApplication server;

        /// <summary>
        /// A fresh folder per run keeps runs from sharing files.
        /// </summary>
        public static string WorkingFolder { get; } = Path.Combine(Path.GetTempPath(), "garvarel-tests-" + Guid.NewGuid().ToString("N"));

        public static string ServerUrl { get; private set; }

        public static Store Server => StandInServer.StoreOf(server);

        public static void Start()
        {
            lock (startLock)
            {
                // Start may be called by every test; only the first call starts the server.
                if (server != null)
                {
                    return;
                }
                // Port 0 lets the system pick a free port; the bound address is read from Urls
                // once started.
                server = StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
                server.StartAsync().GetAwaiter().GetResult();
                ServerUrl = server.Urls.First();
                PlatformRegistration.Register(WorkingFolder);
                // Points the settings at the address the server actually bound.
                Settings.Instance.PssUrl = ServerUrl;
            }
        }
    }
}
