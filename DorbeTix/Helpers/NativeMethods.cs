using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace DorbeTix.Helpers
{
    public static class NativeMethods
    {
        /// <summary>
        /// Takes the keyboard focus off whatever control holds it in the main window, so an open
        /// drop-down or text box lets go before the view changes.
        /// </summary>
        public static void SimulateFocusReset()
        {
            Dispatcher.UIThread.Post(() =>
                (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.FocusManager?.ClearFocus());
        }
    }
}
