/*
 * Avalonia user control whose constructor only builds its markup-defined content.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Forms
{
    public partial class BluetoothInstallDriverView : UserControl
    {
        public BluetoothInstallDriverView()
        {
            InitializeComponent();
        }
    }
}
