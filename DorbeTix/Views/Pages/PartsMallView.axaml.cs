/*
 * Avalonia page code-behind whose constructor only calls InitializeComponent to load its AXAML
 * markup.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class PartsMallView : UserControl
{
    public PartsMallView()
    {
        InitializeComponent();
    }
}
