/*
 * Avalonia page code-behind whose constructor only loads its AXAML markup through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class ToolboxView : UserControl
{
    public ToolboxView()
    {
        InitializeComponent();
    }
}
