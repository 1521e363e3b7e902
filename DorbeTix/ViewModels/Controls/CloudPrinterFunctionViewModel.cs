namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// Function bar of the cloud-printer tab; its view holds no controls.
    /// </summary>
    public partial class CloudPrinterFunctionViewModel : ViewModelBase
    {
    }
}
