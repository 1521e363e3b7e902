/*
 * Code-behind for a page user control whose only work is to load its markup-defined layout when
 * constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Primitives;
using Avalonia.Platform.Storage;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using DorbeTix.Helpers.Converters;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Views.Controls;
using DorbeTix.Helpers;
using DorbeTix.Models;
using CommunityToolkit.Mvvm.Messaging;

namespace DorbeTix.Views.Pages
{
    #region Avalonia示例
    public partial class FeedbackView : UserControl
    {
        public FeedbackView()
        {
            // Builds the control tree from the matching .axaml file; it must run before any named
            // child control is used, or those fields stay null.
            InitializeComponent();
        }
    }
    #endregion
}
