/*
 * Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Forms;

public partial class HelpDeviceInfoView : UserControl
{
    public HelpDeviceInfoView()
    {
        // Builds the markup's controls; they are unavailable until this runs.
        InitializeComponent();
    }
}
