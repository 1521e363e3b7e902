/*
 * Avalonia page code-behind whose constructor only calls InitializeComponent to build its AXAML
 * layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class SubmitForReviewView : UserControl
{
    public SubmitForReviewView()
    {
        InitializeComponent();
    }
}
