// Stands in for the app projects' IBusyIndicatorFactory: puts a "please wait" overlay on screen.
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInBusyIndicatorFactory : IBusyIndicatorFactory
    {
        // The overlay shown last, null before the first.
        public static StandInBusyIndicator Last { get; private set; }

        public Task<IBusyIndicator> CreateAsync(string message, Action onCancel = null)
        {
            var indicator = new StandInBusyIndicator(message, onCancel);
            Last = indicator;
            return Task.FromResult<IBusyIndicator>(indicator);
        }
    }
}
