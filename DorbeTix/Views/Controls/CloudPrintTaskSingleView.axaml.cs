/*
 * Avalonia user control code-behind whose layout is defined in its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Controls;

public partial class CloudPrintTaskSingleView : UserControl
{
    public CloudPrintTaskSingleView()
    {
        // Builds the control from its XAML; named children exist only afterward.
        InitializeComponent();
    }
}
