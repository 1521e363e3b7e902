using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Channels;

namespace DorbeTix.Views.Pages;

public partial class SDKDownView : UserControl
{
    private SDK? selectedItem;
    private bool canOper;
    public SDKDownView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds one centred row for a kit entry; the text comes from the row's data context, so the
    /// same template works for every item it is applied to.
    /// </summary>
    private static StackPanel BuildSdkNameItem()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8d,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        var nameText = new TextBlock();
        panel.Children.Add(nameText);
        // The binding path is case-sensitive and must match the item's property name exactly.
        nameText.Bind(TextBlock.TextProperty, new Binding("name"));
        // Fonts are tried left to right, so a later family is only used when an earlier one is
        // unavailable.
        nameText.FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI");
        nameText.HorizontalAlignment = HorizontalAlignment.Center;

        return panel;
    }
}
