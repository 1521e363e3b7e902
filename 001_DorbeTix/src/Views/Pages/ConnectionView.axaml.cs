using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using DorbeTix.Models;
using System;

namespace DorbeTix.Views.Pages;

public partial class SDKDownView : UserControl
{
    /// <summary>
    /// A new template object is built on every read of this property, so each use gets its own
    /// controls and its own name scope.
    /// </summary>
    private IControlTemplate SearchComboBoxTemplate => new FuncControlTemplate<ComboBox>(BuildSearchComboBoxTemplate);

    /// <summary>
    /// The PART_ names registered here are the ones ComboBox looks up in its template. Renaming
    /// them detaches the text box, popup or item list from the control's behaviour.
    /// </summary>
    private Control BuildSearchComboBoxTemplate(ComboBox comboBox, INameScope nameScope)
    {
        var root = new Grid();

        // This is added to the root Grid first, so it is drawn behind the input row. Its look
        // comes from the ComboBox's own Background, BorderBrush, BorderThickness and CornerRadius.
        var background = new Border { Name = "Background" };
        nameScope.Register("Background", background);
        background[!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
        background[!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
        background[!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty);
        background[!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty);
        root.Children.Add(background);

        var inputGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        root.Children.Add(inputGrid);

        var searchBox = new TextBox
        {
            Name = "PART_EditableTextBox",
            BorderThickness = new Thickness(0),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextAlignment = TextAlignment.Center,
            FontSize = 20,
            FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI"),
            Padding = new Thickness(10, 0, 0, 0)
        };
        nameScope.Register("PART_EditableTextBox", searchBox);
        Grid.SetColumn(searchBox, 0);
        // This binding has no source, so it resolves against the data context (the page logic),
        // not the ComboBox.
        searchBox[!TextBox.TextProperty] = new Binding("SearchText");

        // The localizer may return either a binding or a plain string, and both cases are handled.
        var watermark = new Helpers.Localizer.LocalizeExtension("Please_Select_Printer_Model").ProvideValue(null!);
        if (watermark is IBinding watermarkBinding)
            searchBox[!TextBox.WatermarkProperty] = watermarkBinding;
        else
            searchBox.Watermark = watermark as string;

        // Every TextChanged fires TextInputCommand, and the command receives the event args.
        var textInputAction = new InvokeCommandAction { PassEventArgsToCommand = true };
        textInputAction[!InvokeCommandAction.CommandProperty] = new Binding("TextInputCommand");
        var textChangedTrigger = new EventTriggerBehavior { EventName = "TextChanged" };
        textChangedTrigger.Actions.Add(textInputAction);
        Interaction.GetBehaviors(searchBox).Add(textChangedTrigger);
        inputGrid.Children.Add(searchBox);

        var dropDownIcon = new Border
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 13, 18, 14),
            Child = new Image
            {
                Source = new Bitmap(AssetLoader.Open(new Uri($"avares://{typeof(SDKDownView).Assembly.GetName().Name}/Assets/Images/dropdown.png")))
            }
        };
        Grid.SetColumn(dropDownIcon, 1);
        inputGrid.Children.Add(dropDownIcon);

        var popup = new Popup
        {
            Name = "PART_Popup",
            WindowManagerAddShadowHint = false,
            PlacementTarget = comboBox,
            PlacementMode = PlacementMode.Bottom,
            HorizontalOffset = 0,
            IsLightDismissEnabled = true
        };
        nameScope.Register("PART_Popup", popup);
        // This is TwoWay so that a light-dismiss close writes IsDropDownOpen back as false.
        popup[!Popup.IsOpenProperty] = new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay };
        // The drop-down is never narrower than the ComboBox itself.
        popup[!Layoutable.MinWidthProperty] = new Binding("Bounds.Width")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        };
        popup[!Layoutable.MaxHeightProperty] = new Binding("MaxDropDownHeight")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ComboBox), Tree = TreeType.Logical },
            Converter = this.FindResource("ScaleConverter") as IValueConverter
        };
        root.Children.Add(popup);

        var popupBorder = new Border
        {
            Name = "PopupBorder",
            Background = Brushes.White,
            BorderBrush = new ImmutableSolidColorBrush(0xFFDDDDDDu),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Margin = new Thickness(0, 4, 0, 0),
            Padding = new Thickness(0, 6, 0, 6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top
        };
        nameScope.Register("PopupBorder", popupBorder);
        // Visibility follows SearchModels.Count from the data context, independent of whether the
        // popup is open.
        popupBorder[!Visual.IsVisibleProperty] = new Binding("SearchModels.Count")
        {
            Converter = this.FindResource("CountToBooleanConverter") as IValueConverter
        };
        popupBorder[!Layoutable.WidthProperty] = new Binding("Bounds.Width")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ComboBox), Tree = TreeType.Logical },
            Converter = this.FindResource("ScaleConverter") as IValueConverter
        };
        popup.Child = popupBorder;

        var scrollViewer = new ScrollViewer();
        scrollViewer[!ScrollViewer.HorizontalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty);
        scrollViewer[!ScrollViewer.VerticalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty);
        popupBorder.Child = scrollViewer;

        var itemsPresenter = new ItemsPresenter
        {
            Name = "PART_ItemsPresenter",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        nameScope.Register("PART_ItemsPresenter", itemsPresenter);
        itemsPresenter[!ItemsPresenter.ItemsPanelProperty] = new TemplateBinding(ItemsControl.ItemsPanelProperty);
        scrollViewer.Content = itemsPresenter;

        return root;
    }
}
