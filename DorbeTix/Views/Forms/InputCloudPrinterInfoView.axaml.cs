/*
 * Code-behind for an Avalonia user control whose constructor only loads its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Forms;

public partial class InputCloudPrinterInfoView : UserControl
{
    public InputCloudPrinterInfoView()
    {
        this.InitializeComponent();
    }
    
}
