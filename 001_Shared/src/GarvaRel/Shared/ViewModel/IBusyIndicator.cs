/*
 * A disposable busy indicator whose message can be changed.
 */
using System;

namespace GarvaRel.Shared.ViewModel
{
    public interface IBusyIndicator: IDisposable
    {
        void ChangeMessage(string lable);
    }
}
