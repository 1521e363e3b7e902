/*
 * Backs a view whose close command resolves the cloud printer input view model from the app host's
 * services and asks the global event service to switch to it.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DorbeTix.ViewModels.Forms
{
    public partial class HelpDeviceInfoViewModel:ViewModelBase
    {
        readonly IGlobalEvent _globalEvent;
        public HelpDeviceInfoViewModel(IGlobalEvent globalEvent)
        {
            _globalEvent = globalEvent;
        }
        /// <summary>
        /// The toolkit generates a bindable CloseCommand from this method.
        /// </summary>
        [RelayCommand]
        private async void Close()
        {
            InputCloudPrinterInfoViewModel model= App.Host.Services.GetRequiredService<InputCloudPrinterInfoViewModel>();
            await _globalEvent.Exec_ViewSwitch(model, "AutoInstallViewModel");
        }

    }
}
