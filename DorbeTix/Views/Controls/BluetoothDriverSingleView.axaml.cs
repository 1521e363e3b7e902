/*
 * Avalonia user control whose code-behind only builds its view.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls;

public partial class BluetoothDriverSingleView:UserControl
{
    public BluetoothDriverSingleView()
    {
        // Loads the control's paired XAML markup into this instance.
        this.InitializeComponent();
    }
}
