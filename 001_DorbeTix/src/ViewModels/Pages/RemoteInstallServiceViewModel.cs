using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.ViewModels.Pages
{
    /// <summary>
    /// Page view model with no state or commands of its own.
    /// </summary>
    public class RemoteInstallServiceViewModel : ViewModelBase
    {
        public RemoteInstallServiceViewModel()
        {
        }
    }
}
