using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Serilog;

namespace DorbeTix.Views.Pages;

public partial class FillCertificationInfoView : UserControl
{
    private const string NameFontFamily = "Arial,Microsoft YaHei,Segoe UI";
    private const string FirstNameFontFamily = "Arial,Microsoft YaHei,Segoe UI,Microsoft YaHei,Segoe UI";

    /// <summary>
    /// Static and shared by every list; the lambda ignores its arguments and builds a new item
    /// control each time it is called.
    /// </summary>
    private static readonly FuncDataTemplate<object> FirstNameItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildNameItem(FirstNameFontFamily));

    private static readonly FuncDataTemplate<object> NameItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildNameItem(NameFontFamily));

    private static readonly FuncTemplate<Control> PlaceholderTemplate =
        new FuncTemplate<Control>(BuildPlaceholder);

    public FillCertificationInfoView()
    {
        InitializeComponent();
    }

    private static Control BuildNameItem(string fontFamily)
    {
        var grid = new Grid();
        var textBlock = new TextBlock
        {
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            FontFamily = new FontFamily(fontFamily),
            FontSize = 20,
            Margin = new Thickness(5)
        };
        // Resolves against each item's data context, so items need a readable Name property to
        // show any text.
        textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(textBlock);
        return grid;
    }

    private static Control BuildPlaceholder()
    {
        var border = new Border();
        // Template priority lets a local value set on the border override these sizes.
        border.SetValue(Layoutable.WidthProperty, 134d, BindingPriority.Template);
        border.SetValue(Layoutable.HeightProperty, 134d, BindingPriority.Template);
        // Alpha 0 makes the brush fully transparent, yet a non-null background keeps the 134x134
        // area hit-testable.
        border.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.FromArgb(0, 255, 255, 255)), BindingPriority.Template);
        return border;
    }
}
