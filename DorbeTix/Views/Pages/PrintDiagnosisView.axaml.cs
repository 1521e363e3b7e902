/*
 * Avalonia code-behind that only loads the control's paired XAML layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages
{
    public partial class PrintDiagnosisView : UserControl
    {
        public PrintDiagnosisView()
        {
            // Builds the control tree from markup; named elements exist only afterward.
            InitializeComponent();
        }
    }
}
