/*
 * Code-behind whose constructor only loads this control's paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Pages;

public partial class AuthorizeStatusView : UserControl
{
    public AuthorizeStatusView()
    {
        InitializeComponent();
    }
}
