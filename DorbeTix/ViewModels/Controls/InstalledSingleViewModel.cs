namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// An installed driver matched to a catalogue model, on the manual install page.
    /// </summary>
    public class InstalledSingleViewModel : ViewModelBase
    {
        public string Model { get; set; }
        public string DriverName { get; set; }
        public string SN { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string SilentUrl { get; set; }
    }
}
