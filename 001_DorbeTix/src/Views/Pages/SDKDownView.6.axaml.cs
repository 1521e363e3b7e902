using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace DorbeTix.Views.Pages
{
    public partial class SDKDownView : UserControl
    {
        /// Builds the content of one SDK entry: the entry's name, centred.
        private static Control BuildSdkItem(IServiceProvider? serviceProvider)
        {
            // The family list is a fallback chain, so glyphs missing from Arial come from the next
            // listed font.
            var nameText = new TextBlock
            {
                FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI"),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // The binding path is resolved against the row's DataContext at runtime, so the entry
            // object must expose a property spelled exactly "name"; otherwise the text stays empty
            // without an exception.
            nameText.Bind(TextBlock.TextProperty, new Binding("name"));

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8d,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            panel.Children.Add(nameText);
            return panel;
        }
    }
}
