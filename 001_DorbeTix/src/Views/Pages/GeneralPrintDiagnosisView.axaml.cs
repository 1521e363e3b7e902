using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class GeneralPrintDiagnosisView : UserControl
{
    public GeneralPrintDiagnosisView()
    {
        InitializeComponent();
    }
}
