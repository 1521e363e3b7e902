/*
 * Avalonia user control whose layout is built from its paired AXAML markup.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Forms;

public partial class HandAddPrinterView : UserControl
{
    public HandAddPrinterView()
    {
        InitializeComponent();
    }
}
