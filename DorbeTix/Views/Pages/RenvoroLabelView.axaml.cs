/*
 * Avalonia user control whose constructor loads its paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Pages;

public partial class RenvoroLabelView : UserControl
{
    public RenvoroLabelView()
    {
        // Without this call, the XAML-defined content is never built.
        InitializeComponent();
    }
}
