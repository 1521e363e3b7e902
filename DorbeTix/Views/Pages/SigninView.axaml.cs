/*
 * Avalonia page code-behind whose constructor only loads its AXAML-declared layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class SigninView : UserControl
{
    public SigninView()
    {
        InitializeComponent();
    }
}
