using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls
{
    // PENDING(network printers): skeleton so the app builds.
    public class ETHDriverSingleViewModel : ViewModelBase
    {
        public string Model { get; set; }
        private InstallStatusEnum _installStatus;
        public InstallStatusEnum InstallStatus
        {
            get => _installStatus;
            set => SetProperty(ref _installStatus, value);
        }
    }
}
