/*
 * Avalonia user control that loads its layout from paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Forms;

public partial class PrintJobListView : UserControl
{
    public PrintJobListView()
    {
        // Without this call the control shows none of its declared content.
        InitializeComponent();
    }
}
