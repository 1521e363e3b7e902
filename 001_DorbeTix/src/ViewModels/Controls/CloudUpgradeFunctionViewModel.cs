namespace DorbeTix.ViewModels.Controls
{
    // PENDING: skeleton so the app builds.
    public partial class CloudUpgradeFunctionViewModel : ViewModelBase
    {
    }
}
