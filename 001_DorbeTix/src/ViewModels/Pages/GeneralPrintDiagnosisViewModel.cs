namespace DorbeTix.ViewModels.Pages
{
    // PENDING(print diagnosis): skeleton so the app builds.
    public partial class GeneralPrintDiagnosisViewModel : ViewModelBase
    {
    }
}
