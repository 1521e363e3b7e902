/*
 * Avalonia user control that adds no logic beyond loading its markup-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix;

public partial class SearchingView : UserControl
{
    public SearchingView()
    {
        InitializeComponent();
    }
}
