using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// One printer found by the LAN search: its model, where it listens (IP and TCP port) and whether
    /// its network driver is installed.
    /// </summary>
    public class ETHDriverSingleViewModel : ViewModelBase
    {
        public string Model { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        private InstallStatusEnum _installStatus;
        public InstallStatusEnum InstallStatus
        {
            get => _installStatus;
            set => SetProperty(ref _installStatus, value);
        }
    }
}
