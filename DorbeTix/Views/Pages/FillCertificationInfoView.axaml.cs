/*
 * Builds a certification form entirely in code. Its personal and enterprise halves share one grid
 * cell, and only one is shown at a time, because their IsVisible binds to IsIndividualUser and to
 * its negation. Every input reads and writes the inherited DataContext by property name. Text
 * boxes bind a text path, region combo boxes bind an item list and a two-way selected item, and
 * image pickers bind an image, a has-image flag and select and remove commands.
 * InitializeComponent assembles the layout from small static factories, and every caption tracks
 * language changes through indexer bindings on Localizer.Instance.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Media;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media.Immutable;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Platform;
using DorbeTix.Helpers.Localizer;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Imaging;
using Serilog;
using CommunityToolkit.Mvvm.Input;

namespace DorbeTix.Views.Pages
{
    public partial class FillCertificationInfoView : UserControl
    {
        /// <summary>
        /// Comma-separated names form a fallback list: glyphs missing from the first font are taken
        /// from the next one.
        /// </summary>
        private const string FontFamilyName = "Arial,Microsoft YaHei,Segoe UI";
        /// <summary>
        /// Resource URI of the picture drawn behind each image picker, where no image has been
        /// chosen yet.
        /// </summary>
        private const string SelectImageUri = "avares://DorbeTix/Assets/Images/select_image.png";
        /// <summary>
        /// Path markup for two crossing strokes in a 10x10 box, the X drawn on each picker's remove
        /// button.
        /// </summary>
        private const string RemoveIconData = "M 0,0 L 10,10 M 10,0 L 0,10";

        /// <summary>
        /// No AXAML: the page's layout is built in code by InitializeComponent below.
        /// </summary>
        public FillCertificationInfoView()
        {
            // Must run first, since the controls exist only after this builds them.
            InitializeComponent();
        }

        /// <summary>
        /// Font list for city and district items; province items use the list below.
        /// </summary>
        private const string NameFontFamily = "Arial,Microsoft YaHei,Segoe UI";
        private const string ProvinceNameFontFamily = "Arial,Microsoft YaHei,Segoe UI,Microsoft YaHei,Segoe UI";

        /// <summary>
        /// Data template that builds a new province-style name item for each item it realizes.
        /// </summary>
        private static readonly FuncDataTemplate<object> ProvinceNameItemTemplate =
            new FuncDataTemplate<object>((_, _) => BuildNameItem(ProvinceNameFontFamily));

        private static readonly FuncDataTemplate<object> NameItemTemplate =
            new FuncDataTemplate<object>((_, _) => BuildNameItem(NameFontFamily));

        /// <summary>
        /// Template that yields the transparent 134x134 border from BuildPlaceholder.
        /// </summary>
        private static readonly FuncTemplate<Control> PlaceholderTemplate =
            new FuncTemplate<Control>(BuildPlaceholder);

        /// <summary>
        /// Builds one combo box item: a grid holding a centred 20pt text block. Its text binds to
        /// the item's Name property, so every region item must expose Name.
        /// </summary>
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
            // The path is relative to the item's data context, which the combo box sets to the
            // item object.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
            grid.Children.Add(textBlock);
            return grid;
        }

        private static Control BuildPlaceholder()
        {
            var border = new Border();
            // Template priority, as a control template would use, so a local value set later on
            // the border would still win.
            border.SetValue(Layoutable.WidthProperty, 134d, BindingPriority.Template);
            border.SetValue(Layoutable.HeightProperty, 134d, BindingPriority.Template);
            // Alpha 0 makes the fill invisible, but a non-null background still lets the whole
            // 134x134 area receive pointer hits.
            border.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.FromArgb(0, 255, 255, 255)), BindingPriority.Template);
            return border;
        }

        // Region ComboBox items: a new name item per call (province in the first font list).
        private static Control BuildIndividualProvinceItem() => BuildNameItem(ProvinceNameFontFamily);
        /// <summary>
        /// Each call returns a new control, since one control can have only one parent.
        /// </summary>
        private static Control BuildIndividualCityItem() => BuildNameItem(NameFontFamily);
        private static Control BuildIndividualDistrictItem() => BuildNameItem(NameFontFamily);
        private static Control BuildEnterpriseProvinceItem() => BuildNameItem(ProvinceNameFontFamily);
        private static Control BuildEnterpriseCityItem() => BuildNameItem(NameFontFamily);
        private static Control BuildEnterpriseDistrictItem() => BuildNameItem(NameFontFamily);

        // Image pickers' select buttons: a new transparent 134x134 hit area per template application.
        private static Control BuildIdCardEmblemSelectButton() => BuildPlaceholder();
        private static Control BuildIdCardPortraitSelectButton() => BuildPlaceholder();
        private static Control BuildBusinessLicenseSelectButton() => BuildPlaceholder();

        /// <summary>
        /// Adds the TextBox style first, then fills two grids. The personal grid puts its title on
        /// row 0, name and region on row 1, ID number and address on row 2, and the ID card images
        /// on row 3. The enterprise grid runs to row 4 for the license. Both grids sit in one Grid
        /// cell, and the hidden one takes no space.
        /// </summary>
        private void InitializeComponent()
        {
            Styles.Add(CreateTextBoxStyle());

            var individualGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                HorizontalAlignment = HorizontalAlignment.Left,
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*")
            };
            individualGrid.Bind(Visual.IsVisibleProperty, new Binding("IsIndividualUser"));
            individualGrid.Children.Add(CreateTitle("Fill_Personal_Info"));
            individualGrid.Children.Add(CreateTextField("Customer_Name", "IndividualAuthenticatorName", 0, 1, true));
            individualGrid.Children.Add(CreateRegionField(1, 1, new Thickness(32, 24, 0, 0),
                CreateRegionComboBox("IndividualProvinces", "SelectedIndividualProvince", BuildIndividualProvinceItem),
                CreateRegionComboBox("IndividualCities", "SelectedIndividualCity", BuildIndividualCityItem),
                CreateRegionComboBox("IndividualDistricts", "SelectedIndividualDistrict", BuildIndividualDistrictItem)));
            individualGrid.Children.Add(CreateTextField("ID_Card", "IndividualIDCard", 0, 2, false));
            individualGrid.Children.Add(CreateTextField("Business_Address", "IndividualBusinessArea", 1, 2, true));

            var idCardGrid = CreateFieldGrid(0, 3, new Thickness(32, 24, 0, 0));
            idCardGrid.Children.Add(CreateFieldLabel("ID_Card", VerticalAlignment.Top));
            var idCardImages = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Horizontal
            };
            Grid.SetColumn(idCardImages, 1);
            idCardImages.Children.Add(CreateImagePicker("HasIdCardEmblemImage", "IdCardEmblemImage",
                "SelectIdCardEmblemImageCommand", "RemoveIdCardEmblemImageCommand",
                BuildIdCardEmblemSelectButton, "Upload_ID_National_Emblem"));
            idCardImages.Children.Add(CreateImagePicker("HasIdCardPortraitImage", "IdCardPortraitImage",
                "SelectIdCardPortraitImageCommand", "RemoveIdCardPortraitImageCommand",
                BuildIdCardPortraitSelectButton, "Upload_ID_Portrait"));
            idCardGrid.Children.Add(idCardImages);
            individualGrid.Children.Add(idCardGrid);

            var enterpriseGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*")
            };
            enterpriseGrid.Bind(Visual.IsVisibleProperty, new Binding("!IsIndividualUser"));
            enterpriseGrid.Children.Add(CreateTitle("Fill_Enterprise_Info"));
            enterpriseGrid.Children.Add(CreateTextField("Enterprise_Name", "EnterpriseName", 0, 1, false));
            enterpriseGrid.Children.Add(CreateTextField("Authenticator_Name", "EnterpriseAuthenticatorName", 1, 1, false));
            enterpriseGrid.Children.Add(CreateTextField("Enterprise_Short_Name", "EnterpriseShortName", 0, 2, false));
            enterpriseGrid.Children.Add(CreateRegionField(1, 2, new Thickness(32, 41, 0, 0),
                CreateRegionComboBox("EnterpriseProvinces", "SelectedEnterpriseProvince", BuildEnterpriseProvinceItem),
                CreateRegionComboBox("EnterpriseCities", "SelectedEnterpriseCity", BuildEnterpriseCityItem),
                CreateRegionComboBox("EnterpriseDistricts", "SelectedEnterpriseDistrict", BuildEnterpriseDistrictItem)));
            enterpriseGrid.Children.Add(CreateTextField("Social_Credit_Code", "SocialCreditCode", 0, 3, false));
            enterpriseGrid.Children.Add(CreateTextField("Business_Address", "EnterpriseBusinessArea", 1, 3, false));

            var licenseGrid = CreateFieldGrid(0, 4, new Thickness(32, 24, 0, 0));
            licenseGrid.Children.Add(CreateFieldLabel("Business_License", VerticalAlignment.Top));
            var licensePicker = CreateImagePicker("HasBusinessLicenseImage", "BusinessLicenseImage",
                "SelectBusinessLicenseImageCommand", "RemoveBusinessLicenseImageCommand",
                BuildBusinessLicenseSelectButton, null);
            Grid.SetColumn(licensePicker, 1);
            licensePicker.HorizontalAlignment = HorizontalAlignment.Left;
            licenseGrid.Children.Add(licensePicker);
            enterpriseGrid.Children.Add(licenseGrid);

            // The two field columns need about 1500 wide: scroll where the window is narrower.
            Content = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, Content = new Grid
            {
                Children = { individualGrid, enterpriseGrid }
            } };

            NameScope.SetNameScope(this, new NameScope());
        }

        /// <summary>
        /// Goes into the view's own Styles, so it reaches every TextBox on the page. It strips the
        /// border and background from each box and from its template borders in the pointer-over,
        /// focus and disabled states. The rounded grey Border around each box is then the only
        /// visible frame, and template text stays dark grey.
        /// </summary>
        private static Style CreateTextBoxStyle()
        {
            // ARGB with alpha FF: an opaque dark grey.
            var textForeground = new ImmutableSolidColorBrush(0xFF222222);
            // Alpha 00, so fully transparent whatever the colour.
            var transparent = new ImmutableSolidColorBrush(0x00FFFFFF);

            // In the child selectors, Nesting() stands for the TextBox matched here, and
            // Template() reaches into that TextBox's control template.
            return new Style(x => x.OfType<TextBox>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BackgroundProperty, transparent)
                },
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<TextBlock>().Class(":pointerover"))
                    {
                        Setters = { new Setter(TextBlock.ForegroundProperty, textForeground) }
                    },
                    new Style(x => x.Nesting().Class(":pointerover").Template().OfType<TextBlock>())
                    {
                        Setters = { new Setter(TextBlock.ForegroundProperty, textForeground) }
                    },
                    new Style(x => x.Nesting().Class(":focus-within").Class(":focus").Template().OfType<TextBlock>())
                    {
                        Setters = { new Setter(TextBlock.ForegroundProperty, textForeground) }
                    },
                    new Style(x => x.Nesting().Template().OfType<Border>())
                    {
                        Setters = { new Setter(Border.BorderThicknessProperty, new Thickness(0)) }
                    },
                    new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>())
                    {
                        Setters = { new Setter(Border.BackgroundProperty, transparent) }
                    },
                    new Style(x => x.Nesting().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
                    {
                        Setters = { new Setter(Border.BorderBrushProperty, transparent) }
                    },
                    new Style(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("PART_BorderElement"))
                    {
                        Setters = { new Setter(Border.BackgroundProperty, transparent) }
                    },
                    new Style(x => x.Nesting().Class(":focus-within").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
                    {
                        Setters = { new Setter(Border.BackgroundProperty, transparent) }
                    }
                }
            };
        }

        /// <summary>
        /// The resulting text follows Localizer.Instance[key]; for example, key "ID_Card" becomes
        /// the binding path "[ID_Card]".
        /// </summary>
        private static void SetLocalizedText(TextBlock textBlock, string key)
        {
            // The same binding LocalizeExtension makes, built here, as its ProvideValue needs a
            // service provider; it lets the text follow language changes.
            object value = new Binding("[" + key + "]") { Mode = BindingMode.OneWay, Source = Localizer.Instance };
            if (value is IBinding binding)
            {
                textBlock.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                textBlock.Text = value as string;
            }
        }

        /// <summary>
        /// Page heading at row 0, column 0 of either form grid, at 23pt, with its text from the
        /// localizer.
        /// </summary>
        private static TextBlock CreateTitle(string key)
        {
            var title = new TextBlock
            {
                Margin = new Thickness(32, 20, 0, 0),
                FontFamily = new FontFamily(FontFamilyName),
                Foreground = new ImmutableSolidColorBrush(0xFF292D35),
                FontSize = 23,
                FontWeight = FontWeight.Normal
            };
            Grid.SetRow(title, 0);
            Grid.SetColumn(title, 0);
            SetLocalizedText(title, key);
            return title;
        }

        /// <summary>
        /// Each field cell is itself a two-column grid. The label takes the star column, and the
        /// editor sits in a fixed 528-wide column, so editors line up down each form column.
        /// </summary>
        private static Grid CreateFieldGrid(int column, int row, Thickness margin)
        {
            var grid = new Grid
            {
                Margin = margin,
                ColumnDefinitions = new ColumnDefinitions("*,528")
            };
            Grid.SetColumn(grid, column);
            Grid.SetRow(grid, row);
            return grid;
        }

        /// <summary>
        /// The label is followed by an orange-red "*" required mark. Single-line fields pass
        /// Center, while the image rows pass Top so the label lines up with the pickers' top edge.
        /// </summary>
        private static StackPanel CreateFieldLabel(string key, VerticalAlignment verticalAlignment)
        {
            var label = new TextBlock
            {
                FontFamily = new FontFamily(FontFamilyName),
                FontSize = 20,
                Foreground = new ImmutableSolidColorBrush(0xFF292D35),
                VerticalAlignment = verticalAlignment
            };
            SetLocalizedText(label, key);

            // Alpha FF makes this an opaque orange-red.
            var requiredMark = new TextBlock
            {
                Text = "*",
                FontFamily = new FontFamily(FontFamilyName),
                FontSize = 20,
                Foreground = new ImmutableSolidColorBrush(0xFFFD4804),
                VerticalAlignment = verticalAlignment
            };

            // Right alignment pushes the label against the editor column.
            return new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal,
                Children = { label, requiredMark }
            };
        }

        /// <summary>
        /// Builds a frameless text box (see CreateTextBoxStyle) inside a 55-high rounded grey
        /// border. The 40-high box is centred in it, leaving 7.5 above and below.
        /// </summary>
        private static Grid CreateTextField(string labelKey, string textPath, int column, int row, bool fixedWidth)
        {
            var grid = CreateFieldGrid(column, row, new Thickness(32, 24, 0, 0));
            grid.Children.Add(CreateFieldLabel(labelKey, VerticalAlignment.Center));

            var textBox = new TextBox
            {
                FontFamily = new FontFamily(FontFamilyName),
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Left,
                Height = 40,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = 20,
                Cursor = new Cursor(StandardCursorType.Ibeam),
                CaretBrush = new ImmutableSolidColorBrush(0xFF2196F3),
                SelectionBrush = new ImmutableSolidColorBrush(0xFF90CAF9),
                Foreground = new ImmutableSolidColorBrush(0xFF000000)
            };
            Grid.SetColumn(textBox, 0);
            // TextBox.Text binds two-way by default, so typing is written back to textPath on the
            // view model.
            textBox.Bind(TextBox.TextProperty, new Binding(textPath));

            var border = new Border
            {
                CornerRadius = new CornerRadius(10),
                VerticalAlignment = VerticalAlignment.Center,
                Height = 55,
                Background = new ImmutableSolidColorBrush(0xFFF4F5F6),
                Child = textBox
            };
            if (fixedWidth)
            {
                // Pins the border to 528, the width of the field column it sits in.
                border.Width = 528;
            }
            Grid.SetColumn(border, 1);
            grid.Children.Add(border);

            return grid;
        }

        /// <summary>
        /// Shows the "Business_Area" label, then the given combo boxes in one row, 10 apart. Three
        /// 150-wide boxes take 3 × 150 + 2 × 10 = 470 of the 528 column.
        /// </summary>
        private static Grid CreateRegionField(int column, int row, Thickness margin, params ComboBox[] comboBoxes)
        {
            var grid = CreateFieldGrid(column, row, margin);
            grid.Children.Add(CreateFieldLabel("Business_Area", VerticalAlignment.Center));

            var panel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Spacing = 10
            };
            Grid.SetColumn(panel, 1);
            // Boxes appear in argument order: province, city, district.
            panel.Children.AddRange(comboBoxes);
            grid.Children.Add(panel);

            return grid;
        }

        /// <summary>
        /// The combo box's items come from itemsPath, and its selection goes to selectedPath, both
        /// on the inherited DataContext.
        /// </summary>
        private static ComboBox CreateRegionComboBox(string itemsPath, string selectedPath, Func<Control> buildItem)
        {
            var comboBox = new ComboBox
            {
                Width = 150,
                Background = new ImmutableSolidColorBrush(0xFFF4F5F6),
                BorderThickness = new Thickness(0)
            };
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            // TwoWay, so a pick in the list is written to the view model, and the view model can
            // also set the selection.
            comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath) { Mode = BindingMode.TwoWay });
            // Calls buildItem for every realized item, giving each item its own control.
            comboBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => buildItem());
            return comboBox;
        }

        /// <summary>
        /// Stacks four layers in a 134x134 frame. At the bottom is the select_image picture, then
        /// the bound image preview (shown while hasImagePath is true), then a transparent select
        /// button covering the frame. On top is a round remove button, also shown only while there
        /// is an image. A click anywhere outside the remove button runs the select command, even
        /// over a preview.
        /// </summary>
        private static Grid CreateImagePicker(string hasImagePath, string imagePath, string selectCommandPath,
            string removeCommandName, Func<Control> buildSelectButton, string captionKey)
        {
            var framePanel = new Panel();
            // A new Bitmap is read from the asset stream for each picker.
            framePanel.Children.Add(new Image
            {
                Source = new Bitmap(AssetLoader.Open(new Uri(SelectImageUri)))
            });

            var previewImage = new Image { Stretch = Stretch.Uniform };
            previewImage.Bind(Image.SourceProperty, new Binding(imagePath));

            // Both borders clip to a radius of 10. The inner one sits 1 in, so the preview is cut
            // to rounded corners inside the frame.
            var preview = new Border
            {
                ClipToBounds = true,
                CornerRadius = new CornerRadius(10),
                Child = new Panel
                {
                    Children =
                    {
                        new Border
                        {
                            Margin = new Thickness(1),
                            CornerRadius = new CornerRadius(10),
                            ClipToBounds = true,
                            Child = previewImage
                        }
                    }
                }
            };
            // While hasImagePath is false, the preview is hidden and the select_image picture
            // shows.
            preview.Bind(Visual.IsVisibleProperty, new Binding(hasImagePath));
            framePanel.Children.Add(preview);

            var selectButton = new Button();
            selectButton.Bind(Button.CommandProperty, new Binding(selectCommandPath));
            // This style lives in the button's own Styles and matches the button itself. It
            // replaces the whole template with buildSelectButton's result, so the button draws
            // nothing and the layers beneath show through.
            selectButton.Styles.Add(new Style(x => x.OfType<Button>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.TemplateProperty,
                        new FuncControlTemplate<Button>((_, _) => buildSelectButton()))
                }
            });
            // Added after the preview, so it lies over it and takes clicks there.
            framePanel.Children.Add(selectButton);

            // A 24x24 button with corner radius 12 is a circle. Its background has alpha 0x80, a
            // half-transparent black behind the white X, and the button sits at the frame's
            // centre.
            var removeButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8),
                Width = 24,
                Height = 24,
                CornerRadius = new CornerRadius(12),
                Background = new ImmutableSolidColorBrush(0x80000000),
                Padding = new Thickness(0),
                Content = new Avalonia.Controls.Shapes.Path
                {
                    Data = Geometry.Parse(RemoveIconData),
                    Stroke = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    StrokeThickness = 2,
                    Width = 10,
                    Height = 10
                }
            };
            // Unlike the select command, this path resolves from the nearest UserControl ancestor,
            // for example "DataContext.RemoveIdCardEmblemImageCommand".
            removeButton.Bind(Button.CommandProperty, new Binding("DataContext." + removeCommandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            removeButton.Bind(Visual.IsVisibleProperty, new Binding(hasImagePath));
            // Added last, so it lies above the select button and receives clicks within its 24x24
            // area.
            framePanel.Children.Add(removeButton);

            // The 9-wide side margins make each picker 152 wide, so the two ID card pickers take
            // 304 of the 528 column.
            var innerGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                Margin = new Thickness(9, 0, 9, 0)
            };
            innerGrid.Children.Add(new Border
            {
                Width = 134,
                Height = 134,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = framePanel
            });

            // The business license picker passes null, so it gets no caption.
            if (captionKey != null)
            {
                var caption = new TextBlock
                {
                    FontFamily = new FontFamily(FontFamilyName),
                    Foreground = new ImmutableSolidColorBrush(0xFF68758D),
                    FontSize = 18,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 19, 0, 19)
                };
                SetLocalizedText(caption, captionKey);
                Grid.SetRow(caption, 1);
                innerGrid.Children.Add(caption);
            }

            // This wrapper top-aligns the picker in its cell, and its second row stays empty.
            return new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                VerticalAlignment = VerticalAlignment.Top,
                Children = { innerGrid }
            };
        }
    }
}
