using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;

namespace DorbeTix.Views.Pages;

public partial class FillCertificationInfoView : UserControl
{
    /// <summary>
    /// Code-behind only; the page's layout comes from the paired AXAML file.
    /// </summary>
    public FillCertificationInfoView()
    {
        // Must run first, since named controls exist only after this loads.
        InitializeComponent();
    }
}
