using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace DorbeTix.Views.Pages;
public partial class AutoInstallView : UserControl
{
    public AutoInstallView()
    {
        // Loads the matching XAML markup and builds this control's visual content.
        InitializeComponent();
    }
}
