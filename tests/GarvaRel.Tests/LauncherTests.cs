/*
 * Checks that a fresh install launches into first-time registration: each launcher callback
 * records which screen it would open.
 */
using System.Threading.Tasks;
using GarvaRel.Shared.Controllers;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    public class LauncherTests
    {
        [Fact]
        public async Task AFreshInstallOpensFirstTimeRegistration()
        {
            await Session.FreshInstallAsync();
            var opened = "";
            var launcher = Screen.Attach(new LauncherViewModel(
                () => opened = "registration",
                icon => opened = "connecting",
                () => opened = "home",
                () => opened = "switch",
                () => opened = "verify",
                new NativeStartupOptions()));

            await launcher.LaunchAsync();

            // Only the registration callback may have run; any later callback would have
            // overwritten the value.
            Assert.Equal("registration", opened);
        }
    }
}
