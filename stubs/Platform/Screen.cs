// Stands in for the app's screens: what each screen hands its view model (UI thread, dialogs, busy indicator).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public static class Screen
    {
        // Button index the next dialogs answer with; a run may change it. The project's two-button dialogs list their
        // buttons as [negative, positive] and read 0 as the positive one (OK, Allow, Retry, Switch).
        public static Func<IDialogModel, int> Answer { get; set; } = dialog => 0;

        public static List<IDialogModel> Dialogs { get; } = new List<IDialogModel>();

        public static Action<string> Output { get; set; } = Console.WriteLine;

        public static T Attach<T>(T viewModel) where T : ViewModel
        {
            viewModel.RunOnUiThreadCallback = action => action();
            viewModel.DialogCallback = ShowDialogAsync;
            viewModel.BusyIndicatorFactory = DiContainer.Default.Resolve<IBusyIndicatorFactory>();
            viewModel.OpenLocationSettingsCallback = () => Output("[settings] location settings opened");
            return viewModel;
        }

        private static Task<int> ShowDialogAsync(IDialogModel dialog)
        {
            lock (Dialogs)
            {
                Dialogs.Add(dialog);
            }
            Output($"[dialog] {dialog.Title}: {dialog.Message} [{string.Join(" | ", dialog.ButtonLabels ?? new string[0])}]");
            return Task.FromResult(Answer(dialog));
        }
    }
}
