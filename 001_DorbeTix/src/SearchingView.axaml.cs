using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix;

public class SearchingView : UserControl
{
    public SearchingView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Passing false skips loading the markup, so no animation appears.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
    }
}
