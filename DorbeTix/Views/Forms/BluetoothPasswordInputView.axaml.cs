/*
 * Avalonia user control code-behind whose constructor only loads its XAML-declared layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Forms;

public partial class BluetoothPasswordInputView : UserControl
{
    public BluetoothPasswordInputView()
    {
        InitializeComponent();
    }
}
