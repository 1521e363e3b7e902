/*
 * Avalonia control code-behind whose constructor only loads its AXAML-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls;

public partial class CloudUpgradeFunctionView : UserControl
{
    public CloudUpgradeFunctionView()
    {
        InitializeComponent();
    }
}
