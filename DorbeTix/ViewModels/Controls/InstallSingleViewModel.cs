using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// A catalogue model in the search results; SN carries the catalogue description.
    /// </summary>
    public class InstallSingleViewModel : ViewModelBase
    {
        public string Model { get; set; }
        public string SN { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string SilentUrl { get; set; }
        public string SystemName { get; set; }
        public string COM { get; set; }
        public string State { get; set; }

        private InstallStatusEnum _installStatus;
        public InstallStatusEnum InstallStatus
        {
            get => _installStatus;
            set => SetProperty(ref _installStatus, value);
        }
    }
}
