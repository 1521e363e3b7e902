namespace DorbeTix.ViewModels.Forms
{
    // PENDING(network printers): skeleton so the app builds.
    public partial class LANNetworkConfigurationViewModel : ViewModelBase
    {
    }
}
