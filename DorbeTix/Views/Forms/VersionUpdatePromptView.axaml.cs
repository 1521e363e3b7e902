/*
 * Avalonia user control that only loads its XAML layout and adds no logic.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Forms
{
    public partial class VersionUpdatePromptView : UserControl
    {
        public VersionUpdatePromptView()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();

        }
    }
}
