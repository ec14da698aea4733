/*
 * Dialog content: a title, a message, button labels and an action for closing.
 */
using System;

namespace GarvaRel.Shared.ViewModel
{
    public interface IDialogModel
    {
        String Title { get; }
        String Message { get; }
        String[] ButtonLabels { get; }
        Action OnClose { get; }
    }
}
