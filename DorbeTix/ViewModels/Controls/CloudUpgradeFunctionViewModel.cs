using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;

namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// The button beside the Cloud_Upgrade tab: reads the plugged printer, which CloudUpgradeViewModel
    /// does through its LocalUpgrade binding, and looks up its firmware.
    /// </summary>
    public partial class CloudUpgradeFunctionViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;

        public CloudUpgradeFunctionViewModel(IGlobalEvent globalEvent)
        {
            _globalEvent = globalEvent;
        }

        [RelayCommand]
        private async Task GetPrinterInfo()
        {
            await _globalEvent.Exec_LocalUpgrade();
        }
    }
}
