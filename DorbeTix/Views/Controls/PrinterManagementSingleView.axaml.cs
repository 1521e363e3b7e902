/*
 * Avalonia user control with no code-behind logic beyond construction.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls
{
    public partial class PrinterManagementSingleView : UserControl
    {
        public PrinterManagementSingleView()
        {
            // Loads the paired AXAML layout into this control.
            InitializeComponent();
        }
    }
}
