using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using DorbeTix.Helpers.Localizer;

namespace DorbeTix.Views.Pages;

public partial class SDKDownView : UserControl
{
    private partial class XamlClosure_49
    {
        /// <summary>
        /// Builds the visual tree for a ComboBox template whose editable text box filters the list.
        /// The PART_ names must stay as they are, because the templated ComboBox looks these parts
        /// up by name. If no INameScope is supplied, nothing is registered and those lookups find
        /// nothing.
        /// </summary>
        public static object Build_7(IServiceProvider param)
        {
            var nameScope = param.GetService(typeof(INameScope)) as INameScope;
            var baseUri = (param.GetService(typeof(IUriContext)) as IUriContext)?.BaseUri;

            var root = new Grid();

            // Added first so it draws beneath the text box and the arrow, mirroring the control's
            // own background, border and corners.
            var background = new Border { Name = "Background" };
            nameScope?.Register("Background", background);
            background.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            background.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            background.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            background.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            root.Children.Add(background);

            // The star column gives the text box all the width the auto-sized arrow column does
            // not take.
            var contentGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                }
            };
            root.Children.Add(contentGrid);

            var textBox = new TextBox { Name = "PART_EditableTextBox" };
            nameScope?.Register("PART_EditableTextBox", textBox);
            textBox.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            // Reflection bindings resolve by name against the DataContext at run time, so renaming
            // the view-model member breaks them without a build error.
            textBox.Bind(TextBox.TextProperty, new ReflectionBindingExtension("SearchCategoryText").ProvideValue(param));
            textBox.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);
            textBox.SetValue(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(16777215), BindingPriority.Template);
            textBox.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            textBox.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            textBox.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Center, BindingPriority.Template);
            textBox.SetValue(TemplatedControl.FontSizeProperty, 20d, BindingPriority.Template);
            // Families are tried in order, so the later names serve as fallbacks for glyphs or
            // systems the first lacks.
            textBox.SetValue(TemplatedControl.FontFamilyProperty, new FontFamily(baseUri, "Arial,Microsoft YaHei,Segoe UI"), BindingPriority.Template);
            var watermark = new LocalizeExtension("Please_Select_SDK_Type").ProvideValue(param);
            // The localizer may return a binding, which lets the hint follow a language change, or
            // a plain string. Both cases have to be handled.
            if (watermark is IBinding watermarkBinding)
                textBox.Bind(TextBox.WatermarkProperty, watermarkBinding);
            else
                textBox.SetValue(TextBox.WatermarkProperty, watermark as string, BindingPriority.Template);
            textBox.SetValue(TemplatedControl.PaddingProperty, new Thickness(10, 0, 0, 0), BindingPriority.Template);

            var textChangedTrigger = new EventTriggerBehavior { EventName = "TextChanged" };
            // The command receives the TextChanged event args as its parameter, not a bound value.
            var inputCommandAction = new InvokeCommandAction { PassEventArgsToCommand = true };
            inputCommandAction.Bind(InvokeCommandAction.CommandProperty, new ReflectionBindingExtension("CategoryTextInputCommand").ProvideValue(param));
            textChangedTrigger.Actions.Add(inputCommandAction);
            Interaction.GetBehaviors(textBox).Add(textChangedTrigger);
            contentGrid.Children.Add(textBox);

            var dropDownBorder = new Border();
            dropDownBorder.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            dropDownBorder.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(16777215), BindingPriority.Template);
            dropDownBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            dropDownBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
            dropDownBorder.SetValue(Layoutable.MarginProperty, new Thickness(0, 13, 18, 14), BindingPriority.Template);
            var dropDownImage = new Image();
            // The relative URI is resolved against baseUri. A new Bitmap is decoded every time
            // this template is built.
            dropDownImage.SetValue(Image.SourceProperty, new Bitmap(AssetLoader.Open(new Uri("/Assets/Images/dropdown.png", UriKind.Relative), baseUri)), BindingPriority.Template);
            dropDownBorder.Child = dropDownImage;
            contentGrid.Children.Add(dropDownBorder);

            var popup = new Popup { Name = "PART_Popup" };
            nameScope?.Register("PART_Popup", popup);
            popup.SetValue(Popup.WindowManagerAddShadowHintProperty, false, BindingPriority.Template);
            // TwoWay lets a light dismiss close the popup and write false back to IsDropDownOpen.
            // One-way would leave the ComboBox thinking it is still open.
            popup.Bind(Popup.IsOpenProperty, new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay });
            // Keeps the popup at least as wide as the control it drops from.
            popup.Bind(Layoutable.MinWidthProperty, new ReflectionBindingExtension("Bounds.Width")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            }.ProvideValue(param));
            popup.Bind(Layoutable.MaxHeightProperty, new ReflectionBindingExtension("$parent[ComboBox].MaxDropDownHeight")
            {
                Converter = (IValueConverter)new StaticResourceExtension("ScaleConverter").ProvideValue(param)
            }.ProvideValue(param));
            // A TemplateBinding with no property targets the templated control itself, so the
            // popup is placed relative to the whole ComboBox.
            popup.Bind(Popup.PlacementTargetProperty, new TemplateBinding());
            popup.SetValue(Popup.PlacementModeProperty, PlacementMode.Bottom, BindingPriority.Template);
            popup.SetValue(Popup.HorizontalOffsetProperty, 0d, BindingPriority.Template);
            popup.SetValue(Popup.IsLightDismissEnabledProperty, true, BindingPriority.Template);
            root.Children.Add(popup);

            var popupBorder = new Border { Name = "PopupBorder" };
            nameScope?.Register("PopupBorder", popupBorder);
            popupBorder.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(4294967295), BindingPriority.Template);
            // The list frame's visibility follows Categorys.Count through CountToBooleanConverter,
            // so it tracks the filtered item count.
            popupBorder.Bind(Visual.IsVisibleProperty, new ReflectionBindingExtension("Categorys.Count")
            {
                Converter = (IValueConverter)new StaticResourceExtension("CountToBooleanConverter").ProvideValue(param)
            }.ProvideValue(param));
            popupBorder.SetValue(Border.BorderBrushProperty, new ImmutableSolidColorBrush(4292730333), BindingPriority.Template);
            popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1), BindingPriority.Template);
            popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(8, 8, 8, 8), BindingPriority.Template);
            popupBorder.SetValue(Layoutable.MarginProperty, new Thickness(0, 4, 0, 0), BindingPriority.Template);
            popupBorder.SetValue(Decorator.PaddingProperty, new Thickness(0, 6, 0, 6), BindingPriority.Template);
            popupBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            popupBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
            // $parent[ComboBox] finds the nearest ComboBox ancestor. Its width passes through
            // ScaleConverter before it is used.
            popupBorder.Bind(Layoutable.WidthProperty, new ReflectionBindingExtension("$parent[ComboBox].Bounds.Width")
            {
                Converter = (IValueConverter)new StaticResourceExtension("ScaleConverter").ProvideValue(param)
            }.ProvideValue(param));
            popup.Child = popupBorder;

            var scrollViewer = new ScrollViewer();
            scrollViewer.Bind(ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty));
            scrollViewer.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));
            popupBorder.Child = scrollViewer;

            var itemsPresenter = new ItemsPresenter { Name = "PART_ItemsPresenter" };
            nameScope?.Register("PART_ItemsPresenter", itemsPresenter);
            // The item layout comes from the ComboBox's ItemsPanel, not from this template.
            itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
            itemsPresenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            scrollViewer.Content = itemsPresenter;

            return root;
        }
    }
}
