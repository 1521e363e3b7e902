/*
 * Builds in code a page where the user picks a printer model, an SDK type and a platform from
 * three searchable drop-down lists, enters a scenario description, sees the SDK file name and
 * starts a download. All values and actions come from bindings against the inherited DataContext:
 * list sources, selected items, search text, text-input commands, a refresh command run on pointer
 * press, Description, SDKName, DownSdkCommand and IsUpdating. InitializeLayout registers three
 * converters in Resources first, because the combo-box and button templates look them up later
 * with FindResource on this view when they are applied. Labels, watermarks and the button caption
 * bind to Localizer indexer paths.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Helpers.Converters;
using DorbeTix.Helpers.Localizer;

namespace DorbeTix.Views.Pages;

/// <summary>
/// SDK下载
/// </summary>
public partial class SDKDownView : UserControl
{
    /// <summary>
    /// Font fallback list shared by most text on the page; the templates repeat the same string
    /// literally, so a change here does not reach them.
    /// </summary>
    private const string TextFontFamily = "Arial,Microsoft YaHei,Segoe UI";
    /// <summary>
    /// Colours are ARGB values passed straight to ImmutableSolidColorBrush, with the alpha byte
    /// first.
    /// </summary>
    private const uint TitleColor = 0xFF292D35;
    private const uint HintColor = 0xFF68758D;
    private const uint FieldBackgroundColor = 0xFFF4F5F6;
    private const uint TextHoverColor = 0xFF222222;
    /// <summary>
    /// Alpha byte 00 makes this fully transparent; it hides TextBox and combo-box backgrounds and
    /// borders without removing them.
    /// </summary>
    private const uint TransparentWhite = 0x00FFFFFF;

    /// <summary>
    /// Page for downloading device SDKs; its layout is built in code by InitializeLayout.
    /// </summary>
    public SDKDownView()
    {
        InitializeLayout();
    }

    /// <summary>
    /// Order matters: resources and view-level styles are added before any control is created, so
    /// templates built later can resolve the converters and every TextBox or ComboBoxItem under the
    /// view picks up the styles.
    /// </summary>
    private void InitializeLayout()
    {
        // The resource keys are the strings the templates later pass to FindResource; renaming one
        // here without the matching lookup makes that lookup return null, and the binding then
        // runs with no converter.
        Resources.Add("CountToBooleanConverter", CreateCountToBooleanConverter());
        Resources.Add("ScaleConverter", CreateScaleConverter());
        Resources.Add("ButtonEnabledColorConverter", CreateButtonEnabledColorConverter());

        // Added at view level, so it reaches every TextBox on the page, including the search boxes
        // inside the combo-box templates.
        Styles.Add(CreateTextBoxStyle(true));
        Styles.Add(CreateComboBoxItemStyle());
        Styles.Add(CreateComboBoxHoverStyle());

        // Row 0 holds the header, row 1 is empty and so collapses to zero height, and row 2 (star)
        // holds both the form and the action buttons.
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

        // The brackets are fixed text and only the middle part is localized, so a translation
        // never has to contain them.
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

        // Six Auto rows, of which rows 0 to 4 receive a field row below.
        var form = new Grid
        {
            Margin = new Thickness(40, 30, 40, 30),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto")
        };
        Grid.SetRow(form, 2);
        root.Children.Add(form);

        form.Children.Add(CreateSelectorRow(0, "Printer_Model", "SearchModels", "SelectedProduct",
            CreateProductItemTemplate(), CreateProductComboBoxTemplate()));
        form.Children.Add(CreateSelectorRow(1, "SDK_Type", "Categorys", "SelectedCategory",
            CreateCategoryItemTemplate(), CreateCategoryComboBoxTemplate()));
        form.Children.Add(CreateSelectorRow(2, "Platform_Application", "Platforms", "SelectedPlatform",
            CreatePlatformItemTemplate(), CreatePlatformComboBoxTemplate()));

        // The description label is aligned to the top with a 10 px top margin so it lines up with
        // the first line of the tall multi-line box, not its middle.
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
        // Two-way so typing writes Description back to the view model.
        descriptionBox.Bind(TextBox.TextProperty, new Binding("Description") { Mode = BindingMode.TwoWay });
        // The extra style without the hover and focus text setters sits on the box itself, on top
        // of the view-level TextBox style.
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
        // One-way display of the SDK file name; the user cannot edit it here.
        fileName.Bind(TextBlock.TextProperty, new Binding("SDKName"));
        fileRow.Children.Add(fileName);
        form.Children.Add(fileRow);

        // Bottom-right alignment plus the bottom margin keeps the buttons in the lower right
        // corner of the same cell as the form.
        var actions = new StackPanel
        {
            Margin = new Thickness(0, 36, 80, 48),
            VerticalAlignment = VerticalAlignment.Bottom,
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetRow(actions, 2);
        // The root grid defines no columns, so column 1 is clamped by Avalonia to its single
        // column and the panel shares that cell with the form.
        Grid.SetColumn(actions, 1);
        root.Children.Add(actions);

        var downloadButton = new Button
        {
            Margin = new Thickness(16, 0, 0, 0)
        };
        // No CommandParameter is set, so DownSdkCommand runs with a null parameter.
        downloadButton.Bind(Button.CommandProperty, new Binding("DownSdkCommand"));
        // The template is applied through a style on the button itself, so only this button gets
        // the pill-shaped look.
        var buttonStyle = new Style(x => x.OfType<Button>());
        buttonStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateDownloadButtonTemplate()));
        downloadButton.Styles.Add(buttonStyle);
        actions.Children.Add(downloadButton);
    }

    /// <summary>
    /// Each call makes a new immutable brush; they are cheap and may be shared between controls.
    /// </summary>
    private static IBrush SolidBrush(uint color)
    {
        return new ImmutableSolidColorBrush(color);
    }

    private static void SetLocalizedText(TextBlock textBlock, string key)
    {
        // A binding to the Localizer indexer gives live text that follows language changes (the
        // markup extension's ProvideValue needs a XAML service provider, so it is not used here).
        var value = LocalizedText(key);
        // LocalizedText always returns a Binding, so the text is bound rather than set once.
        if (value is IBinding binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            textBlock.Text = value?.ToString();
        }
    }

    private static IBinding LocalizedText(string key)
    {
        // For key "SDK_Type" the path is "[SDK_Type]", which calls the Localizer indexer with that
        // string; the explicit Source makes it independent of the DataContext.
        return new Binding($"[{key}]") { Mode = BindingMode.OneWay, Source = Localizer.Instance };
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

    /// <summary>
    /// Column 0 is 130 px wide for the label and column 1 sizes to its field, so all rows line up
    /// on the same label edge; the vertical margin gives 20 px between rows.
    /// </summary>
    private static Grid CreateFieldRow(int row)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,Auto"),
            Margin = new Thickness(0, 10, 0, 10)
        };
        // Sets only the attached row; the caller must add the returned grid to the form grid for
        // it to take effect.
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
        // Labels are right-aligned in the 130 px column, so with the 17 px right margin each label
        // ends 17 px before its field.
        Grid.SetColumn(label, 0);
        SetLocalizedText(label, key);
        return label;
    }

    /// <summary>
    /// Builds one label-plus-ComboBox row; itemsPath and selectedPath name view-model properties,
    /// and the templates decide how items and the closed box look.
    /// </summary>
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
        // ItemsSource and SelectedItem bind to the DataContext; SelectedItem uses the property's
        // default binding mode, so a selection can flow back to the view model.
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
        comboBox.Styles.Add(CreateComboBoxItemStyle());
        comboBox.Styles.Add(CreateComboBoxStyle(comboBoxTemplate));
        comboBox.Styles.Add(CreateComboBoxHoverStyle());

        // Each press on the combo box runs RefreshListCommand and passes the
        // PointerPressedEventArgs as its parameter.
        var trigger = new EventTriggerBehavior { EventName = "PointerPressed" };
        var refreshAction = new InvokeCommandAction { PassEventArgsToCommand = true };
        refreshAction.Bind(InvokeCommandAction.CommandProperty, new Binding("RefreshListCommand"));
        trigger.Actions.Add(refreshAction);
        Interaction.GetBehaviors(comboBox).Add(trigger);

        grid.Children.Add(comboBox);
        return grid;
    }

    /// <summary>
    /// Helper for single-setter styles; selectors used with it in child styles must start with
    /// Nesting() so they extend the parent style's selector.
    /// </summary>
    private static Style CreateSetterStyle(Func<Selector?, Selector> selector, AvaloniaProperty property, object value)
    {
        var style = new Style(selector);
        style.Setters.Add(new Setter(property, value));
        return style;
    }

    /// <summary>
    /// With withTextForeground true the style also sets the hover and focus foreground of
    /// TextBlocks inside the TextBox template; the remaining setters strip the template border and
    /// make its backgrounds transparent in normal, hover, focus and disabled states.
    /// </summary>
    private static Style CreateTextBoxStyle(bool withTextForeground)
    {
        var style = new Style(x => x.OfType<TextBox>());
        if (withTextForeground)
        {
            style.Children.Add(CreateSetterStyle(x => x.Nesting().Template().OfType<TextBlock>().Class(":pointerover"),
                TextBlock.ForegroundProperty, SolidBrush(TextHoverColor)));
            style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":pointerover").Template().OfType<TextBlock>(),
                TextBlock.ForegroundProperty, SolidBrush(TextHoverColor)));
            style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":focus-within").Class(":focus").Template().OfType<TextBlock>(),
                TextBlock.ForegroundProperty, SolidBrush(TextHoverColor)));
        }
        // These direct setters give the TextBox itself no border and a transparent background, so
        // the surrounding field Border supplies the visible shape.
        style.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, SolidBrush(TransparentWhite)));
        // The child styles reach into the TextBox template so its Border stays transparent and
        // borderless in each pseudo-class state.
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Template().OfType<Border>(),
            Border.BorderThicknessProperty, new Thickness(0)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":pointerover").Template().OfType<Border>(),
            Border.BackgroundProperty, SolidBrush(TransparentWhite)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"),
            Border.BorderBrushProperty, SolidBrush(TransparentWhite)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("PART_BorderElement"),
            Border.BackgroundProperty, SolidBrush(TransparentWhite)));
        style.Children.Add(CreateSetterStyle(x => x.Nesting().Class(":focus-within").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"),
            Border.BackgroundProperty, SolidBrush(TransparentWhite)));
        return style;
    }

    /// <summary>
    /// Used both at view level and on each combo box; items get 12 by 6 px padding and centred
    /// content.
    /// </summary>
    private static Style CreateComboBoxItemStyle()
    {
        var style = new Style(x => x.OfType<ComboBoxItem>());
        style.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 6, 12, 6)));
        style.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        return style;
    }

    /// <summary>
    /// Keeps the template Border's background at the field colour when the pointer is over the
    /// combo box.
    /// </summary>
    private static Style CreateComboBoxHoverStyle()
    {
        return CreateSetterStyle(x => x.OfType<ComboBox>().Class(":pointerover").Template().OfType<Border>(),
            Border.BackgroundProperty, SolidBrush(FieldBackgroundColor));
    }

    /// <summary>
    /// Gives every combo box the same 528 by 55 px rounded field and swaps in the given control
    /// template.
    /// </summary>
    private static Style CreateComboBoxStyle(IControlTemplate template)
    {
        var style = new Style(x => x.OfType<ComboBox>());
        style.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)));
        style.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, SolidBrush(FieldBackgroundColor)));
        // Width and height are set as double because Layoutable width and height are double
        // properties.
        style.Setters.Add(new Setter(Layoutable.WidthProperty, 528d));
        style.Setters.Add(new Setter(Layoutable.HeightProperty, 55d));
        style.Setters.Add(new Setter(TemplatedControl.TemplateProperty, template));
        return style;
    }

    /// <summary>
    /// Each call makes a new converter.
    /// </summary>
    private static IValueConverter CreateCountToBooleanConverter()
    {
        return new CountToBooleanConverter();
    }

    private static IValueConverter CreateScaleConverter()
    {
        return new ScaleConverter();
    }

    private static IValueConverter CreateButtonEnabledColorConverter()
    {
        return new ButtonEnabledColorConverter();
    }

    /// <summary>
    /// Product items are the model names themselves (SearchModels holds strings).
    /// </summary>
    private static IDataTemplate CreateProductItemTemplate()
    {
        // The data argument is ignored; the empty-path Binding on the TextBlock takes the item
        // itself from the DataContext the ComboBoxItem receives.
        return new FuncDataTemplate<string>((_, _) =>
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            var text = new TextBlock();
            panel.Children.Add(text);
            text.Bind(TextBlock.TextProperty, new Binding());
            text.FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI");
            text.HorizontalAlignment = HorizontalAlignment.Center;
            return panel;
        });
    }

    /// <summary>
    /// Category and platform items share one builder that shows each item's name property.
    /// </summary>
    private static IDataTemplate CreateCategoryItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildSdkItem(null));
    }

    private static IDataTemplate CreatePlatformItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildSdkItem(null));
    }

    /// Builds the content of one SDK entry: the entry's name, centred.
    private static Control BuildSdkItem(IServiceProvider? serviceProvider)
    {
        var nameText = new TextBlock
        {
            FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI"),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The path "name" is matched against the item's property name as written, including its
        // case.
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

    /// <summary>
    /// A new template object is built on every call, so each combo box gets its own controls and
    /// its own name scope. The three differ only in the view-model names they bind.
    /// </summary>
    private IControlTemplate CreateProductComboBoxTemplate()
    {
        return new FuncControlTemplate<ComboBox>((comboBox, nameScope) =>
            BuildSearchComboBoxTemplate(comboBox, nameScope, "SearchText", "TextInputCommand", "SearchModels.Count", "Please_Select_Printer_Model"));
    }

    private IControlTemplate CreateCategoryComboBoxTemplate()
    {
        return new FuncControlTemplate<ComboBox>((comboBox, nameScope) =>
            BuildSearchComboBoxTemplate(comboBox, nameScope, "SearchCategoryText", "CategoryTextInputCommand", "Categorys.Count", "Please_Select_SDK_Type"));
    }

    private IControlTemplate CreatePlatformComboBoxTemplate()
    {
        return new FuncControlTemplate<ComboBox>((comboBox, nameScope) =>
            BuildSearchComboBoxTemplate(comboBox, nameScope, "SearchPlatformText", "PlatformTextInputCommand", "Platforms.Count", "Please_Select_Platform"));
    }

    /// <summary>
    /// Builds the visual tree of one searchable combo box: a background Border, an editable TextBox
    /// with a drop-down icon, and a Popup holding the item list. Parts registered in nameScope with
    /// PART_ names are the ones the ComboBox looks up when its template is applied.
    /// </summary>
    private Control BuildSearchComboBoxTemplate(ComboBox comboBox, INameScope nameScope, string textPath, string commandPath, string countPath, string watermarkKey)
    {
        var root = new Grid();

        // TemplateBindings copy background, border and corner radius from the ComboBox, so the
        // style's 10 px corners and field colour show here.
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
            Background = new ImmutableSolidColorBrush(TransparentWhite),
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextAlignment = TextAlignment.Center,
            FontSize = 20,
            FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI"),
            Padding = new Thickness(10, 0, 0, 0)
        };
        // The control's Name alone is not enough inside a template; registering it in the
        // template's name scope is what makes the part findable.
        nameScope.Register("PART_EditableTextBox", searchBox);
        Grid.SetColumn(searchBox, 0);
        // No source is given, so the path resolves against the inherited DataContext, e.g.
        // "SearchText" for the product box.
        searchBox[!TextBox.TextProperty] = new Binding(textPath);

        // The hint follows language changes through the Localizer binding.
        searchBox[!TextBox.WatermarkProperty] = LocalizedText(watermarkKey);

        // Every TextChanged fires the text input command, and the command receives the event args.
        var textInputAction = new InvokeCommandAction { PassEventArgsToCommand = true };
        // The command path also resolves against the DataContext, e.g. "CategoryTextInputCommand"
        // for the SDK type box.
        textInputAction[!InvokeCommandAction.CommandProperty] = new Binding(commandPath);
        var textChangedTrigger = new EventTriggerBehavior { EventName = "TextChanged" };
        textChangedTrigger.Actions.Add(textInputAction);
        Interaction.GetBehaviors(searchBox).Add(textChangedTrigger);
        inputGrid.Children.Add(searchBox);

        var dropDownIcon = new Border
        {
            Background = new ImmutableSolidColorBrush(TransparentWhite),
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

        // The popup is placed directly below the ComboBox and closes on a click outside it.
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
        // Two-way so opening the ComboBox shows the popup, and a light-dismiss close writes false
        // back to IsDropDownOpen to keep both in step.
        popup[!Popup.IsOpenProperty] = new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay };
        // The popup is at least as wide as the ComboBox's current bounds.
        popup[!Layoutable.MinWidthProperty] = new Binding("Bounds.Width")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        };
        // MaxDropDownHeight is read from the nearest ComboBox in the logical tree and passed
        // through the ScaleConverter resource before it limits the popup height.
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
        // Visibility follows the list's count from the data context, independent of whether the
        // popup is open.
        popupBorder[!Visual.IsVisibleProperty] = new Binding(countPath)
        {
            Converter = this.FindResource("CountToBooleanConverter") as IValueConverter
        };
        // The list border's width is the ComboBox's width passed through the same ScaleConverter
        // resource.
        popupBorder[!Layoutable.WidthProperty] = new Binding("Bounds.Width")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ComboBox), Tree = TreeType.Logical },
            Converter = this.FindResource("ScaleConverter") as IValueConverter
        };
        popup.Child = popupBorder;

        var scrollViewer = new ScrollViewer();
        // These TemplateBindings read the attached ScrollViewer scroll-bar settings from the
        // ComboBox, so they can be set on the ComboBox itself.
        scrollViewer[!ScrollViewer.HorizontalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty);
        scrollViewer[!ScrollViewer.VerticalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty);
        popupBorder.Child = scrollViewer;

        var itemsPresenter = new ItemsPresenter
        {
            Name = "PART_ItemsPresenter",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        nameScope.Register("PART_ItemsPresenter", itemsPresenter);
        // The items panel comes from the ComboBox; ItemsPresenter then creates one ComboBoxItem
        // per entry in the bound list.
        itemsPresenter[!ItemsPresenter.ItemsPanelProperty] = new TemplateBinding(ItemsControl.ItemsPanelProperty);
        scrollViewer.Content = itemsPresenter;

        return root;
    }

    private IControlTemplate CreateDownloadButtonTemplate()
    {
        return new FuncControlTemplate<Button>((_, _) => BuildDownloadFileButton(null));
    }

    /// <summary>
    /// Builds a 183 by 55 px outlined button face; a corner radius of 28, just over half of 55,
    /// gives fully rounded ends.
    /// </summary>
    private Control BuildDownloadFileButton(IServiceProvider? serviceProvider)
    {
        // Looked up on this view each time the template runs; if the key is missing the result is
        // null and the bindings below run with no converter.
        var enabledColorConverter = this.FindResource("ButtonEnabledColorConverter") as IValueConverter;

        var border = new Border
        {
            BorderThickness = new Thickness(1),
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
            CornerRadius = new CornerRadius(28),
            Width = 183,
            Height = 55
        };
        // The "!" prefix negates IsUpdating in the binding path, so the converter receives true
        // while no update is running; it uses the same bool for the text colour below.
        border.Bind(Border.BorderBrushProperty, new Binding("!IsUpdating") { Converter = enabledColorConverter });

        var text = new TextBlock
        {
            FontFamily = new FontFamily("Arial,Microsoft YaHei,Segoe UI"),
            FontSize = 20,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The text follows language changes through the Localizer binding.
        text.Bind(TextBlock.TextProperty, LocalizedText("Download_File"));
        text.Bind(TextBlock.ForegroundProperty, new Binding("!IsUpdating") { Converter = enabledColorConverter });

        border.Child = text;
        return border;
    }
}
