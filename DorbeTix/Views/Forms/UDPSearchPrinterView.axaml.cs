/*
 * Avalonia user control that builds its view from its XAML markup.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Forms
{
    public partial class UDPSearchPrinterView : UserControl
    {
        public UDPSearchPrinterView()
        {
            // The true argument makes the generated initializer load the XAML.
            InitializeComponent(true);
        }
    }
}
