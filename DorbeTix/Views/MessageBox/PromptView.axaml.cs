/*
 * Avalonia user control code-behind whose constructor only loads its layout from markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace DorbeTix.Views.MessageBox;

public partial class PromptView : UserControl
{
    public PromptView()
    {
        // Builds this control's child tree from its paired markup file.
        InitializeComponent();
    }
}
