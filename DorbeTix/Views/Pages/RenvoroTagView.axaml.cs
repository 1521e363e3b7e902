/*
 * Avalonia page code-behind whose constructor only builds its controls from AXAML through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class RenvoroTagView : UserControl
{
    public RenvoroTagView()
    {
        InitializeComponent();
    }
}
