using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Helpers.Localizer;

namespace DorbeTix.Views.Pages;

public partial class SDKDownView : UserControl
{
    /// <summary>
    /// This is a fallback list of font families. Later families are used when earlier ones are not
    /// available.
    /// </summary>
    private const string TextFontFamily = "Arial,Microsoft YaHei,Segoe UI";
    /// <summary>
    /// Colours are 0xAARRGGBB. The top byte is alpha, so 0xFF is opaque.
    /// </summary>
    private const uint TitleColor = 0xFF292D35;
    private const uint HintColor = 0xFF68758D;
    private const uint FieldBackgroundColor = 0xFFF4F5F6;
    private const uint TextHoverColor = 0xFF222222;
    /// <summary>
    /// Alpha 0x00 makes this fully transparent; it is used to blank out template backgrounds and
    /// borders.
    /// </summary>
    private const uint TransparentWhite = 0x00FFFFFF;

    public SDKDownView()
    {
        InitializeLayout();
    }

    private void InitializeLayout()
    {
        // These resources are registered on this control, so lookups by key from descendants and
        // templates resolve here.
        Resources.Add("CountToBooleanConverter", CreateCountToBooleanConverter());
        Resources.Add("ScaleConverter", CreateScaleConverter());
        Resources.Add("ButtonEnabledColorConverter", CreateButtonEnabledColorConverter());

        // These page-wide styles reach every TextBox and ComboBox below. The TextBox style here
        // includes the hover and focus text colour; the description box adds its own copy without
        // it.
        Styles.Add(CreateTextBoxStyle(true));
        Styles.Add(CreateComboBoxItemStyle());
        Styles.Add(CreateComboBoxHoverStyle());

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };
        Content = root;

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(55, 48, 0, 0)
        };
        root.Children.Add(header);

        var title = new TextBlock
        {
            FontFamily = new FontFamily(TextFontFamily),
            Foreground = SolidBrush(TitleColor),
            FontSize = 23
        };
        SetLocalizedText(title, "SDK_Integration");
        header.Children.Add(title);

        var openBracket = CreateHintText();
        openBracket.Margin = new Thickness(24, 0, 0, 0);
        openBracket.Text = "(";
        header.Children.Add(openBracket);

        var contactHint = CreateHintText();
        SetLocalizedText(contactHint, "SDK_Download_Complete_Contact");
        header.Children.Add(contactHint);

        var closeBracket = CreateHintText();
        closeBracket.Text = ")";
        header.Children.Add(closeBracket);

        var form = new Grid
        {
            Margin = new Thickness(40, 30, 40, 30),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto")
        };
        Grid.SetRow(form, 2);
        root.Children.Add(form);

        // Each call builds one labelled row with a combo box. It passes the row index, the label's
        // localization key, the view-model paths for the items and the selection, and the
        // templates used to draw items and the box.
        form.Children.Add(CreateSelectorRow(0, "Printer_Model", "SearchModels", "SelectedProduct",
            CreateProductItemTemplate(), CreateProductComboBoxTemplate()));
        form.Children.Add(CreateSelectorRow(1, "SDK_Type", "Categorys", "SelectedCategory",
            CreateCategoryItemTemplate(), CreateCategoryComboBoxTemplate()));
        form.Children.Add(CreateSelectorRow(2, "Platform_Application", "Platforms", "SelectedPlatform",
            CreatePlatformItemTemplate(), CreatePlatformComboBoxTemplate()));

        var descriptionRow = CreateFieldRow(3);
        descriptionRow.Children.Add(CreateFieldLabel("Scenario_Description", new Thickness(0, 10, 17, 0), VerticalAlignment.Top));
        var descriptionBorder = new Border
        {
            CornerRadius = new CornerRadius(10),
            VerticalAlignment = VerticalAlignment.Center,
            Width = 528,
            Height = 213,
            Background = SolidBrush(FieldBackgroundColor)
        };
        Grid.SetColumn(descriptionBorder, 1);
        var descriptionBox = new TextBox
        {
            IsHitTestVisible = true,
            IsUndoEnabled = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily(TextFontFamily),
            TextAlignment = TextAlignment.Left,
            Margin = new Thickness(10),
            FontSize = 20,
            Cursor = new Cursor(StandardCursorType.Ibeam),
            CaretBrush = SolidBrush(0xFF2196F3),
            SelectionBrush = SolidBrush(0xFF90CAF9),
            Foreground = SolidBrush(0xFF000000)
        };
        // The binding is two-way so typed text flows back to Description on the view model.
        descriptionBox.Bind(TextBox.TextProperty, new Binding("Description") { Mode = BindingMode.TwoWay });
        descriptionBox.Styles.Add(CreateTextBoxStyle(false));
        descriptionBorder.Child = descriptionBox;
        descriptionRow.Children.Add(descriptionBorder);
        form.Children.Add(descriptionRow);

        var fileRow = CreateFieldRow(4);
        fileRow.Children.Add(CreateFieldLabel("SDK_File", new Thickness(0, 0, 17, 0), VerticalAlignment.Center));
        var fileName = new TextBlock
        {
            FontFamily = new FontFamily(TextFontFamily),
            FontSize = 18,
            Foreground = SolidBrush(HintColor)
        };
        Grid.SetColumn(fileName, 1);
        // This is a one-way display of SDKName; the user cannot edit the file name.
        fileName.Bind(TextBlock.TextProperty, new Binding("SDKName"));
        fileRow.Children.Add(fileName);
        form.Children.Add(fileRow);

        var actions = new StackPanel
        {
            Margin = new Thickness(0, 36, 80, 48),
            VerticalAlignment = VerticalAlignment.Bottom,
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // The actions panel shares root row 2 with the form and is pinned bottom-right, so it sits
        // over the form's lower area rather than in its own row.
        Grid.SetRow(actions, 2);
        Grid.SetColumn(actions, 1);
        root.Children.Add(actions);

        var downloadButton = new Button
        {
            Margin = new Thickness(16, 0, 0, 0)
        };
        downloadButton.Bind(Button.CommandProperty, new Binding("DownSdkCommand"));
        // This style is added only to this button, so the replacement template does not affect any
        // other Button.
        var buttonStyle = new Style(x => x.OfType<Button>());
        buttonStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateDownloadButtonTemplate()));
        downloadButton.Styles.Add(buttonStyle);
        actions.Children.Add(downloadButton);
    }

    private static IBrush SolidBrush(uint color)
    {
        return new ImmutableSolidColorBrush(color);
    }

    private static void SetLocalizedText(TextBlock textBlock, string key)
    {
        // ProvideValue is called with no service provider, so the result may be a binding (live
        // text that follows language changes) or a plain value. Both cases are handled, and a null
        // value leaves the text null.
        var value = new LocalizeExtension(key).ProvideValue(null);
        if (value is IBinding binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            textBlock.Text = value?.ToString();
        }
    }

    private static TextBlock CreateHintText()
    {
        return new TextBlock
        {
            FontFamily = new FontFamily(TextFontFamily),
            FontSize = 18,
            Foreground = SolidBrush(HintColor),
            VerticalAlignment = VerticalAlignment.Center
        };
    }

    private static Grid CreateFieldRow(int row)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,Auto"),
            Margin = new Thickness(0, 10, 0, 10)
        };
        Grid.SetRow(grid, row);
        return grid;
    }

    private static TextBlock CreateFieldLabel(string key, Thickness margin, VerticalAlignment verticalAlignment)
    {
        var label = new TextBlock
        {
            Margin = margin,
            Foreground = SolidBrush(TitleColor),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = verticalAlignment,
            FontSize = 20,
            FontFamily = new FontFamily(TextFontFamily)
        };
        Grid.SetColumn(label, 0);
        SetLocalizedText(label, key);
        return label;
    }

    private static Grid CreateSelectorRow(int row, string labelKey, string itemsPath, string selectedPath,
        IDataTemplate itemTemplate, IControlTemplate comboBoxTemplate)
    {
        var grid = CreateFieldRow(row);
        grid.Children.Add(CreateFieldLabel(labelKey, new Thickness(0, 0, 17, 0), VerticalAlignment.Center));

        var comboBox = new ComboBox
        {
            IsTextSearchEnabled = true,
            ItemTemplate = itemTemplate
        };
        Grid.SetColumn(comboBox, 1);
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
        // The per-box styles apply the item padding, fixed size and custom template to each combo
        // box directly.
        comboBox.Styles.Add(CreateComboBoxItemStyle());
        comboBox.Styles.Add(CreateComboBoxStyle(comboBoxTemplate));
        comboBox.Styles.Add(CreateComboBoxHoverStyle());

        // Pressing the combo box runs RefreshListCommand, so the choices are reloaded every time
        // the list is opened. The pointer event args are passed to the command, so the view model
        // can tell which box was pressed.
        var trigger = new EventTriggerBehavior { EventName = "PointerPressed" };
        var refreshAction = new InvokeCommandAction { PassEventArgsToCommand = true };
        refreshAction.Bind(InvokeCommandAction.CommandProperty, new Binding("RefreshListCommand"));
        trigger.Actions.Add(refreshAction);
        // The trigger is attached per combo box; each selector row builds its own trigger and
        // action.
        Interaction.GetBehaviors(comboBox).Add(trigger);

        grid.Children.Add(comboBox);
        return grid;
    }

    private static Style CreateSetterStyle(Func<Selector?, Selector> selector, AvaloniaProperty property, object value)
    {
        var style = new Style(selector);
        style.Setters.Add(new Setter(property, value));
        return style;
    }

    private static Style CreateTextBoxStyle(bool withTextForeground)
    {
        var style = new Style(x => x.OfType<TextBox>());
        if (withTextForeground)
        {
            // While the pointer is over the TextBox or a template TextBlock, the template text is
            // darkened to TextHoverColor.
            style.Children.Add(CreateSetterStyle(x => x.Nesting().Template().OfType<TextBlock>().Class(":pointerover"),
                TextBlock.ForegroundProperty, SolidBrush(TextHoverColor)));
            style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":pointerover").Template().OfType<TextBlock>(),
                TextBlock.ForegroundProperty, SolidBrush(TextHoverColor)));
            // This style matches only when both :focus-within and :focus are set on the TextBox.
            style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":focus-within").Class(":focus").Template().OfType<TextBlock>(),
                TextBlock.ForegroundProperty, SolidBrush(TextHoverColor)));
        }
        // The TextBox's own border and background are removed, so the surrounding rounded Border
        // supplies the visible field.
        style.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, SolidBrush(TransparentWhite)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Template().OfType<Border>(),
            Border.BorderThicknessProperty, new Thickness(0)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":pointerover").Template().OfType<Border>(),
            Border.BackgroundProperty, SolidBrush(TransparentWhite)));
        // PART_BorderElement is the named border inside the TextBox template. Clearing its brush
        // on focus hides the focus outline.
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"),
            Border.BorderBrushProperty, SolidBrush(TransparentWhite)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("PART_BorderElement"),
            Border.BackgroundProperty, SolidBrush(TransparentWhite)));
        // Keeping the template border transparent when focused stops the focus background from
        // covering the rounded grey field.
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":focus-within").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"),
            Border.BackgroundProperty, SolidBrush(TransparentWhite)));
        return style;
    }

    private static Style CreateComboBoxItemStyle()
    {
        var style = new Style(x => x.OfType<ComboBoxItem>());
        style.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 6, 12, 6)));
        // Item content is centred horizontally inside each drop-down entry.
        style.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        return style;
    }

    private static Style CreateComboBoxHoverStyle()
    {
        // On hover, the combo box's template border keeps the field background colour instead of
        // the default hover colour.
        return CreateSetterStyle(x => x.OfType<ComboBox>().Class(":pointerover").Template().OfType<Border>(),
            Border.BackgroundProperty, SolidBrush(FieldBackgroundColor));
    }

    private static Style CreateComboBoxStyle(IControlTemplate template)
    {
        var style = new Style(x => x.OfType<ComboBox>());
        style.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)));
        style.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, SolidBrush(FieldBackgroundColor)));
        // The width of 528 matches the description field, so all inputs line up on the right.
        style.Setters.Add(new Setter(Layoutable.WidthProperty, 528d));
        style.Setters.Add(new Setter(Layoutable.HeightProperty, 55d));
        style.Setters.Add(new Setter(TemplatedControl.TemplateProperty, template));
        return style;
    }
}
