/*
 * Avalonia user control whose only behaviour is loading its layout on construction.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using DorbeTix.Helpers.Converters;

namespace DorbeTix.Views.Controls;

public partial class InstallSingleView : UserControl
{
    public InstallSingleView()
    {
        // Builds the control's visual tree from its paired XAML markup.
        this.InitializeComponent();
    }
}
