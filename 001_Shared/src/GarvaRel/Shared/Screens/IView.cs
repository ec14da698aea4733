/*
 * A view that exposes a context object and runs actions on the UI thread.
 */
using System;

namespace GarvaRel.Shared.Screens
{
    public interface IView
    {
        Object ContextObject { get; }
        void RunOnUiThread(Action action);
    }
}
