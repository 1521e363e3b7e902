using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using DorbeTix.Helpers.Converters;


namespace DorbeTix.Views.Pages;

/// <summary>
/// SDK下载
/// </summary>
public partial class SDKDownView : UserControl
{
    partial class XamlClosure_49
    {
        /// <summary>
        /// Each call makes a new converter and ignores the service provider.
        /// </summary>
        public static object Build_1(IServiceProvider _)
        {
            return new CountToBooleanConverter();
        }

        public static object Build_2(IServiceProvider _)
        {
            return new ScaleConverter();
        }

        public static object Build_3(IServiceProvider _)
        {
            return new ButtonEnabledColorConverter();
        }

        public static object Build_4(IServiceProvider _)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            var text = new TextBlock();
            panel.Children.Add(text);
            // A Binding with no path shows the bound item itself, not one of its properties.
            text.Bind(TextBlock.TextProperty, new Binding());
            // Fonts are tried in listed order, so glyphs missing from the first come from the
            // later ones.
            text.FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI");
            text.HorizontalAlignment = HorizontalAlignment.Center;
            return panel;
        }
    }
}
