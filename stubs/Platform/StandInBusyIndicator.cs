// Stands in for the app projects' IBusyIndicator: the "please wait" overlay on screen.
using System;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInBusyIndicator : IBusyIndicator
    {
        public StandInBusyIndicator(string message, Action onCancel)
        {
            Message = message;
            OnCancel = onCancel;
            IsShowing = true;
        }

        public string Message { get; private set; }

        // What the overlay's cancel button does; null: no cancel button.
        public Action OnCancel { get; }

        public bool IsShowing { get; private set; }

        public void ChangeMessage(string lable) => Message = lable;

        public void Dispose() => IsShowing = false;
    }
}
