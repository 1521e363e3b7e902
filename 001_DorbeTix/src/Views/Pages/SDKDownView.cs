using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using DorbeTix.Helpers.Localizer;

namespace DorbeTix.Views.Pages
{
    public partial class SDKDownView : UserControl
    {
        private partial class XamlClosure_49
        {
            /// <summary>
            /// Builds the visual tree for one templated drop-down: a background border, an input
            /// row with a text box and an arrow, and a pop-up list. It returns the root grid, and
            /// each element is closed with EndInit only after its children and values are set.
            /// </summary>
            public static object Build_9(IServiceProvider serviceProvider)
            {
                // When there is no name scope, parts are not registered by name. The PART_ names
                // below are the names the templated control looks up, so they must not be renamed.
                var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;
                var baseUri = (serviceProvider.GetService(typeof(IUriContext)) as IUriContext)?.BaseUri;

                var root = new Grid();
                root.BeginInit();

                var background = new Border();
                background.BeginInit();
                root.Children.Add(background);
                background.Name = "Background";
                nameScope?.Register("Background", background);
                AvaloniaObjectExtensions.Bind(background, Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                AvaloniaObjectExtensions.Bind(background, Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                AvaloniaObjectExtensions.Bind(background, Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                AvaloniaObjectExtensions.Bind(background, Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                background.EndInit();

                var inputGrid = new Grid();
                inputGrid.BeginInit();
                root.Children.Add(inputGrid);
                // The star column gives the text box all the width the auto-sized arrow column
                // does not use.
                inputGrid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                };

                var textBox = new TextBox();
                textBox.BeginInit();
                inputGrid.Children.Add(textBox);
                textBox.Name = "PART_EditableTextBox";
                nameScope?.Register("PART_EditableTextBox", textBox);
                textBox.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                // This binding and the command binding below resolve against the DataContext, not
                // the templated parent.
                AvaloniaObjectExtensions.Bind(textBox, TextBox.TextProperty, new Binding("SearchPlatformText"));
                textBox.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d), BindingPriority.Template);
                // The alpha byte is zero, so the brush is transparent and the background border
                // shows through. A non-null brush still lets the area receive pointer input.
                textBox.SetValue(TemplatedControl.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
                textBox.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                textBox.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                textBox.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Center, BindingPriority.Template);
                textBox.SetValue(TemplatedControl.FontSizeProperty, 20d, BindingPriority.Template);
                textBox.SetValue(TemplatedControl.FontFamilyProperty, new FontFamily(baseUri, "Arial,Microsoft YaHei,Segoe UI"), BindingPriority.Template);
                // LocalizeExtension can return either a binding or a plain value. A binding lets
                // the prompt follow language changes, and a plain value is set once.
                var watermark = new LocalizeExtension("Please_Select_Platform").ProvideValue(serviceProvider);
                if (watermark is IBinding watermarkBinding)
                    AvaloniaObjectExtensions.Bind(textBox, TextBox.WatermarkProperty, watermarkBinding);
                else
                    textBox.SetValue((AvaloniaProperty)TextBox.WatermarkProperty, watermark, BindingPriority.Template);
                textBox.SetValue(TemplatedControl.PaddingProperty, new Thickness(10d, 0d, 0d, 0d), BindingPriority.Template);

                var textChangedTrigger = new EventTriggerBehavior();
                textChangedTrigger.SetValue(EventTriggerBehavior.EventNameProperty, "TextChanged", BindingPriority.Template);
                var textInputCommand = new InvokeCommandAction();
                AvaloniaObjectExtensions.Bind(textInputCommand, InvokeCommandAction.CommandProperty, new Binding("PlatformTextInputCommand"));
                // The bound command receives the TextChanged event arguments as its parameter.
                textInputCommand.PassEventArgsToCommand = true;
                textChangedTrigger.Actions.Add(textInputCommand);
                Interaction.GetBehaviors(textBox).Add(textChangedTrigger);
                textBox.EndInit();

                var arrowBorder = new Border();
                arrowBorder.BeginInit();
                inputGrid.Children.Add(arrowBorder);
                arrowBorder.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                arrowBorder.SetValue(Border.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
                arrowBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                arrowBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
                // The arrow is inset 13 from the top, 14 from the bottom and 18 from the right
                // edge.
                arrowBorder.SetValue(Layoutable.MarginProperty, new Thickness(0d, 13d, 18d, 14d), BindingPriority.Template);

                var arrowImage = new Image();
                arrowImage.BeginInit();
                arrowBorder.Child = arrowImage;
                arrowImage.SetValue(Image.SourceProperty, (IImage)new BitmapTypeConverter().ConvertFrom(serviceProvider as ITypeDescriptorContext, CultureInfo.InvariantCulture, "/Assets/Images/dropdown.png"), BindingPriority.Template);
                arrowImage.EndInit();
                arrowBorder.EndInit();
                inputGrid.EndInit();

                var popup = new Popup();
                popup.BeginInit();
                root.Children.Add(popup);
                popup.Name = "PART_Popup";
                nameScope?.Register("PART_Popup", popup);
                popup.SetValue(Popup.WindowManagerAddShadowHintProperty, false, BindingPriority.Template);
                // TwoWay lets a light-dismiss close write false back to IsDropDownOpen, keeping
                // the control and the pop-up in step.
                AvaloniaObjectExtensions.Bind(popup, Popup.IsOpenProperty, new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay });
                // MinWidth tracks the templated parent's width, so the pop-up is never narrower
                // than the control.
                AvaloniaObjectExtensions.Bind(popup, Layoutable.MinWidthProperty, new Binding("Bounds.Width")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                // The height cap comes from the ancestor ComboBox's MaxDropDownHeight after
                // passing through ScaleConverter, so the pop-up never grows past it.
                AvaloniaObjectExtensions.Bind(popup, Layoutable.MaxHeightProperty, new Binding("MaxDropDownHeight")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ComboBox) },
                    Converter = (IValueConverter)new StaticResourceExtension("ScaleConverter").ProvideValue(serviceProvider)
                });
                // A TemplateBinding with no property binds to the templated parent itself, so the
                // pop-up is anchored to the control and opens directly below it.
                AvaloniaObjectExtensions.Bind(popup, Popup.PlacementTargetProperty, new TemplateBinding());
                popup.SetValue(Popup.PlacementModeProperty, PlacementMode.Bottom, BindingPriority.Template);
                popup.SetValue(Popup.HorizontalOffsetProperty, 0d, BindingPriority.Template);
                // Clicking outside the pop-up closes it.
                popup.SetValue(Popup.IsLightDismissEnabledProperty, true, BindingPriority.Template);

                var popupBorder = new Border();
                popupBorder.BeginInit();
                popup.Child = popupBorder;
                popupBorder.Name = "PopupBorder";
                nameScope?.Register("PopupBorder", popupBorder);
                popupBorder.SetValue(Border.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(0xFFFFFFFFu), BindingPriority.Template);
                // The list border is shown only when the converter maps the platform count to
                // true. The pop-up itself can still be open, but with no platforms it shows
                // nothing.
                AvaloniaObjectExtensions.Bind(popupBorder, Visual.IsVisibleProperty, new Binding("Platforms.Count")
                {
                    Converter = (IValueConverter)new StaticResourceExtension("CountToBooleanConverter").ProvideValue(serviceProvider)
                });
                popupBorder.SetValue(Border.BorderBrushProperty, (IBrush)new ImmutableSolidColorBrush(0xFFDDDDDDu), BindingPriority.Template);
                popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d), BindingPriority.Template);
                popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(8d, 8d, 8d, 8d), BindingPriority.Template);
                // A 4-unit top margin leaves a gap between the control and the list.
                popupBorder.SetValue(Layoutable.MarginProperty, new Thickness(0d, 4d, 0d, 0d), BindingPriority.Template);
                popupBorder.SetValue(Decorator.PaddingProperty, new Thickness(0d, 6d, 0d, 6d), BindingPriority.Template);
                popupBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                popupBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                // The list width follows the ancestor ComboBox's width through the same converter
                // used for the height cap.
                AvaloniaObjectExtensions.Bind(popupBorder, Layoutable.WidthProperty, new Binding("Bounds.Width")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ComboBox) },
                    Converter = (IValueConverter)new StaticResourceExtension("ScaleConverter").ProvideValue(serviceProvider)
                });

                var scrollViewer = new ScrollViewer();
                scrollViewer.BeginInit();
                popupBorder.Child = scrollViewer;
                AvaloniaObjectExtensions.Bind(scrollViewer, ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty));
                AvaloniaObjectExtensions.Bind(scrollViewer, ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));

                var itemsPresenter = new ItemsPresenter();
                itemsPresenter.BeginInit();
                scrollViewer.Content = itemsPresenter;
                itemsPresenter.Name = "PART_ItemsPresenter";
                nameScope?.Register("PART_ItemsPresenter", itemsPresenter);
                AvaloniaObjectExtensions.Bind(itemsPresenter, ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
                itemsPresenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                itemsPresenter.EndInit();
                scrollViewer.EndInit();
                popupBorder.EndInit();
                popup.EndInit();

                root.EndInit();
                return root;
            }
        }
    }
}
