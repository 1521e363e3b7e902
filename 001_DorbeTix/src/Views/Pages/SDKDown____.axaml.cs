using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using DorbeTix.Helpers.Localizer;


namespace DorbeTix.Views.Pages
{
    /// <summary>
    /// SDKDownView.xaml 的交互逻辑
    /// </summary>
    public partial class SDKDownView : UserControl
    {
        /// <summary>
        /// Builds the download button in code: a transparent pill-shaped border around centered
        /// text, both coloured from the same converter so they change together when IsUpdating
        /// flips.
        /// </summary>
        private Control BuildDownloadFileButton(IServiceProvider serviceProvider)
        {
            var enabledColorConverter = this.FindResource("ButtonEnabledColorConverter") as IValueConverter;

            var border = new Border
            {
                BorderThickness = new Thickness(1),
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                CornerRadius = new CornerRadius(28),
                Width = 183,
                Height = 55
            };
            // "!IsUpdating" negates the bound value, so the converter receives true when no update
            // is running.
            border.Bind(Border.BorderBrushProperty, new Binding("!IsUpdating") { Converter = enabledColorConverter });

            var text = new TextBlock
            {
                FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI"),
                FontSize = 20,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // ProvideValue may return a binding (live language switching) or a plain value; both
            // cases are handled below.
            var localizedText = new LocalizeExtension("Download_File").ProvideValue(serviceProvider);
            if (localizedText is IBinding textBinding)
            {
                text.Bind(TextBlock.TextProperty, textBinding);
            }
            else
            {
                // A null result leaves the text empty rather than throwing.
                text.Text = localizedText?.ToString();
            }
            text.Bind(TextBlock.ForegroundProperty, new Binding("!IsUpdating") { Converter = enabledColorConverter });

            border.Child = text;
            return border;
        }
    }
}
