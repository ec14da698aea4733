/*
 * Message bus event that carries an AppState, which is Foreground when no argument is given;
 * EventId is the full type name, so all instances share one id.
 */
using DSoft.Messaging;

namespace GarvaRel.Shared.Utils
{

    public class AppStateEvent : MessageBusEvent
    {
        public AppStateEvent()
        {
            CurrentAppState = AppState.Foreground;
        }

        public AppStateEvent(AppState appState)
        {
            CurrentAppState = appState;
        }

        public AppState CurrentAppState;


        public override string EventId => GetType().FullName;
    }
}
