/*
 * Builds the stream settings tab's visual tree in code: a localized title, a three-column grid of
 * editors for streams 1 to 3, and a Refresh/Apply button row. Every editor binds by path to the
 * DataContext, so the view keeps no settings state of its own. The bound properties are item
 * lists, selected items, StreamSettings.Data[n] fields, bitrate text and range flags. BuildLayout
 * creates one NameScope and hands it to each factory, which registers its named controls; only
 * afterwards is the scope attached and completed. Only column 0 has row labels, so columns 1 and 2
 * line up with it only because they add their controls in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using DrameTo.Helpers;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
using System.Reactive;
using Avalonia.Controls.Converters;
using Avalonia.Interactivity;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using DrameTo.Converters;
using DrameTo.Localization;

namespace DrameTo.Views
{
    public partial class StreamSettingsTab : UserControl
    {
        /// <summary>
        /// SVG-style path data that Geometry.Parse turns into the warning icon in
        /// CreateBitRateInput; the icon is drawn only by its stroke, because no Fill is set.
        /// </summary>
        private const string WarningIconData = "M14,7 A7,7 0 0,0 0,7 M0,7 A7,7 0 1,0 14,7 M7,3l0,5 M7,9l0,2";

        /// <summary>
        /// Alpha 0x00 makes this fully transparent, so combo boxes and text boxes show the tab
        /// background; one immutable instance is shared by every input.
        /// </summary>
        private static readonly IBrush InputBackground = new ImmutableSolidColorBrush(0x00FFFFFFu);

        private void BuildLayout()
        {
            // Collects every named control from all the factory methods; names must be registered
            // before Complete is called at the end of this method.
            var nameScope = new NameScope();

            // ARGB 0x1FFFFFFF is white at alpha 0x1F (31/255, about 12% opacity), a light tint
            // over whatever is behind the tab.
            Background = new ImmutableSolidColorBrush(0x1FFFFFFFu);
            // The converters must be in Resources before any item is shown, because
            // CreateLocalizedNameText looks them up by key.
            Resources.Add("EncTypeToNameConverter", new EncTypeToNameConverter());
            Resources.Add("EncLevelTypeToNameConverter", new EncLevelTypeToNameConverter());
            Resources.Add("BitTypeToNameConverter", new BitTypeToNameConverter());

            var root = new StackPanel { Margin = new Thickness(50, 20, 0, 0) };

            var titleLabel = new Label { Margin = new Thickness(0, 0, 0, 10), FontSize = 16 };
            SetLocalizedContent(titleLabel, "Common.Label.StreamSettings");
            root.Children.Add(titleLabel);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto"),
                ShowGridLines = false
            };
            // Applies only inside this grid: validation errors on its inputs use tooltip
            // templates, resolved as dynamic resources so they can come from the theme.
            grid.Styles.Add(new Style(x => x.OfType<DataValidationErrors>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.TemplateProperty, new DynamicResourceExtension("TooltipDataValidationContentTemplate")),
                    new Setter(DataValidationErrors.ErrorTemplateProperty, new DynamicResourceExtension("TooltipDataValidationErrorTemplate"))
                }
            });

            // Column 0 is stream 1 with labels; streams 2 and 3 differ only in whether their
            // encode-type box preselects its first item.
            grid.Children.Add(CreateFirstStreamColumn(nameScope));
            grid.Children.Add(CreateStreamColumn(nameScope, 2, selectFirstEncodeType: false));
            grid.Children.Add(CreateStreamColumn(nameScope, 3, selectFirstEncodeType: true));
            root.Children.Add(grid);

            var buttonPanel = new StackPanel
            {
                Margin = new Thickness(0, 20, 0, 0),
                Orientation = Orientation.Horizontal,
                Spacing = 10
            };
            // One binding enables or disables both buttons together.
            buttonPanel.Bind(IsEnabledProperty, new Binding("StreamSettingsButtonsEnabled"));

            var refreshButton = new Button
            {
                Name = "RefreshButton",
                Width = 100,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            nameScope.Register("RefreshButton", refreshButton);
            refreshButton.Bind(Button.CommandProperty, new Binding("RefreshStreamSettingsButtonPressedCommand"));
            // The command receives the Refresh button itself as its parameter, set through Source
            // here and through RelativeSource Self for Apply below.
            refreshButton.Bind(Button.CommandParameterProperty, new Binding { Source = refreshButton });
            SetLocalizedContent(refreshButton, "Common.Button.Refresh");
            refreshButton.Bind(ToolTip.TipProperty, new Binding("RefreshStreamSettingsButtonTooltip"));
            buttonPanel.Children.Add(refreshButton);

            var applyButton = new Button
            {
                Name = "ApplyButton",
                Width = 100,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            nameScope.Register("ApplyButton", applyButton);
            applyButton.Bind(Button.CommandProperty, new Binding("ApplyStreamSettingsButtonPressedCommand"));
            applyButton.Bind(Button.CommandParameterProperty, new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            SetLocalizedContent(applyButton, "Common.Button.Apply");
            applyButton.Bind(ToolTip.TipProperty, new Binding("ApplyStreamSettingsButtonTooltip"));
            buttonPanel.Children.Add(applyButton);

            root.Children.Add(buttonPanel);

            Content = new Panel { Children = { root } };

            // The scope is attached to this control before completion, so names registered by the
            // factories can be looked up from the tab.
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Stream 1 uses labelled rows, and none of its boxes preselects an item, so its selections
        /// come only from the bindings. Frame rate and I-frame bind straight to
        /// StreamSettings.Data[0] fields; the other boxes bind to per-stream SelectedItem
        /// properties.
        /// </summary>
        private StackPanel CreateFirstStreamColumn(INameScope nameScope)
        {
            var column = new StackPanel { Spacing = 5 };
            Grid.SetColumn(column, 0);

            // The header is a fixed "1" with the same width (120) as the inputs under it.
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_StreamLabel", new Label { Width = 120, Content = "1" }));
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_VideoEncodeType",
                CreateComboBox(nameScope, "myEnc1ComboBox", "Enc1Items", "Enc1SelectedItem", "EncTypeToNameConverter", selectFirst: false, alignWithLabel: true)));
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_VideoEncodeLevel",
                CreateComboBox(nameScope, "myEncLevel1ComboBox", "EncLevel1Items", "EncLevel1SelectedItem", "EncLevelTypeToNameConverter", selectFirst: false, alignWithLabel: true)));
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_Resolution",
                CreateComboBox(nameScope, "myRes1ComboBox", "Res1Items", "Res1SelectedItem", null, selectFirst: false, alignWithLabel: true)));
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_FrameRate",
                CreateComboBox(nameScope, "myFps1ComboBox", "Fps1Items", "StreamSettings.Data[0].Fps", null, selectFirst: false, alignWithLabel: true)));
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_IFrame",
                CreateComboBox(nameScope, "myIframe1ComboBox", "Iframe1Items", "StreamSettings.Data[0].IfInt", null, selectFirst: false, alignWithLabel: true)));
            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_BitrateType",
                CreateComboBox(nameScope, "myBitTypeComboBox", "BitType1Items", "BitType1SelectedItem", "BitTypeToNameConverter", selectFirst: false, alignWithLabel: true)));

            // This label goes inside the quality panel instead of a CreateRow row, so it is
            // disabled together with the slider when the bitrate type is not VBR.
            var qualityLabel = new Label { Width = 150, Margin = new Thickness(0, 5, 0, 0) };
            SetLocalizedContent(qualityLabel, "View.StreamSettingsTab.Lbl_VideoQuality");
            column.Children.Add(CreateQualityPanel(1, qualityLabel, CreateQualitySlider(nameScope, 1)));

            column.Children.Add(CreateRow("View.StreamSettingsTab.Lbl_BitRateKbps", CreateBitRateInput(nameScope, 1)));

            var rangeInfoLabel = CreateRangeInfoLabel(1);
            // The left margin shifts the range text right, under the input column, instead of
            // under the 150-wide labels.
            rangeInfoLabel.Margin = new Thickness(145, 0, 0, 0);
            column.Children.Add(rangeInfoLabel);

            return column;
        }

        /// <summary>
        /// stream is 1-based; index = stream - 1 is used both as the grid column and as the
        /// StreamSettings.Data index. For example, stream 3 goes to column 2 and edits Data[2].
        /// Level, resolution, fps, I-frame and bit-type boxes always preselect their first item;
        /// the encode-type box follows selectFirstEncodeType.
        /// </summary>
        private StackPanel CreateStreamColumn(INameScope nameScope, int stream, bool selectFirstEncodeType)
        {
            var index = stream - 1;
            var column = new StackPanel { Margin = new Thickness(10, 0, 0, 0), Spacing = 5 };
            Grid.SetColumn(column, index);

            // A plain number header stands in for the row labels that only column 0 carries.
            column.Children.Add(new Label { Content = stream.ToString() });
            column.Children.Add(CreateComboBox(nameScope, $"vEnc{stream}ComboBox", $"Enc{stream}Items", $"Enc{stream}SelectedItem", "EncTypeToNameConverter", selectFirstEncodeType));
            column.Children.Add(CreateComboBox(nameScope, $"vEncLevel{stream}ComboBox", $"EncLevel{stream}Items", $"EncLevel{stream}SelectedItem", "EncLevelTypeToNameConverter", true));
            column.Children.Add(CreateComboBox(nameScope, $"vRes{stream}ComboBox", $"Res{stream}Items", $"Res{stream}SelectedItem", null, true));
            column.Children.Add(CreateComboBox(nameScope, $"vFps{stream}ComboBox", $"Fps{stream}Items", $"StreamSettings.Data[{index}].Fps", null, true));
            column.Children.Add(CreateComboBox(nameScope, $"vIframe{stream}ComboBox", $"Iframe{stream}Items", $"StreamSettings.Data[{index}].IfInt", null, true));
            column.Children.Add(CreateComboBox(nameScope, $"vBitType{stream}ComboBox", $"BitType{stream}Items", $"BitType{stream}SelectedItem", "BitTypeToNameConverter", true));
            column.Children.Add(CreateQualityPanel(stream, CreateQualitySlider(nameScope, stream)));
            column.Children.Add(CreateBitRateInput(nameScope, stream));
            column.Children.Add(CreateRangeInfoLabel(stream));

            return column;
        }

        /// <summary>
        /// Pairs a localized, vertically centred 150-wide label with the given control in one
        /// horizontal row.
        /// </summary>
        private static StackPanel CreateRow(string labelKey, Control control)
        {
            var label = new Label
            {
                Width = 150,
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            SetLocalizedContent(label, labelKey);

            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { label, control }
            };
        }

        /// <summary>
        /// Registers the box under name, binds its items and its two-way selection, and sets a
        /// localized item template when a converter key is given. Callers pass null for resolution,
        /// fps and I-frame, whose items are shown as they are.
        /// </summary>
        private ComboBox CreateComboBox(INameScope nameScope, string name, string itemsPath, string selectedItemPath, string? converterKey, bool selectFirst, bool alignWithLabel = false)
        {
            var comboBox = new ComboBox { Name = name, Width = 120 };
            nameScope.Register(name, comboBox);
            if (alignWithLabel)
            {
                // Only column 0 passes alignWithLabel; it centres the box beside its row label and
                // keeps the selected item scrolled into view in the drop-down.
                comboBox.VerticalAlignment = VerticalAlignment.Center;
                comboBox.AutoScrollToSelectedItem = true;
            }
            comboBox.Background = InputBackground;
            comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            if (selectFirst)
            {
                // This is set after ItemsSource is bound and before the two-way SelectedItem
                // binding is attached.
                comboBox.SelectedIndex = 0;
            }
            comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedItemPath) { Mode = BindingMode.TwoWay });
            if (converterKey != null)
            {
                // The localized template also follows language switches (StreamSettingsTab.cs).
                comboBox.ItemTemplate = CreateLocalizedNameTemplate(converterKey);
            }
            return comboBox;
        }

        /// <summary>
        /// The panel is enabled only while IsBitType{stream}VBR is true, so quality can be edited
        /// only for VBR streams. Its -5 bottom margin, together with the slider's -10 top margin,
        /// tightens the vertical spacing around the slider.
        /// </summary>
        private static StackPanel CreateQualityPanel(int stream, params Control[] children)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, -5) };
            panel.Bind(IsEnabledProperty, new Binding($"IsBitType{stream}VBR"));
            panel.Orientation = Orientation.Horizontal;
            panel.Children.AddRange(children);
            return panel;
        }

        /// <summary>
        /// Snapping with TickFrequency 1 between 0 and 9 limits the slider to ten whole-number
        /// positions. Its value is written two-way to StreamSettings.Data[stream - 1].Quality.
        /// </summary>
        private static Slider CreateQualitySlider(INameScope nameScope, int stream)
        {
            var name = $"vQuality{stream}Slider";
            var slider = new Slider
            {
                Name = name,
                Width = 120,
                Margin = new Thickness(0, -10, 0, 0),
                IsSnapToTickEnabled = true,
                Maximum = 9,
                Minimum = 0,
                TickFrequency = 1
            };
            nameScope.Register(name, slider);
            slider.Bind(RangeBase.ValueProperty, new Binding($"StreamSettings.Data[{stream - 1}].Quality") { Mode = BindingMode.TwoWay });
            return slider;
        }

        /// <summary>
        /// The text box fills the star column, and the warning border sits in the Auto column.
        /// While the warning is hidden it takes no space, so the text box spans the full 120 width;
        /// when shown, it narrows the text box.
        /// </summary>
        private static Grid CreateBitRateInput(INameScope nameScope, int stream)
        {
            var textBoxName = $"Bps{stream}TextBox";
            var textBox = new TextBox
            {
                Name = textBoxName,
                Height = 30,
                MinHeight = 30,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = InputBackground
            };
            nameScope.Register(textBoxName, textBox);
            textBox.Bind(TextBox.TextProperty, new Binding($"Bps{stream}") { Mode = BindingMode.TwoWay });

            var warningBorder = new Border();
            Grid.SetColumn(warningBorder, 1);
            // The leading "!" negates the bound boolean, so the warning appears exactly when
            // IsBps{stream}InRange is false; its tooltip shows Bps{stream}ErrorMsg.
            warningBorder.Bind(IsVisibleProperty, new Binding($"!IsBps{stream}InRange"));
            warningBorder.Bind(ToolTip.TipProperty, new Binding($"Bps{stream}ErrorMsg"));

            var warningIcon = new Avalonia.Controls.Shapes.Path
            {
                Width = 14,
                Height = 14,
                Margin = new Thickness(5),
                Data = Geometry.Parse(WarningIconData)
            };
            // Binding the stroke to a dynamic resource makes the icon follow the theme's error
            // colour.
            warningIcon.Bind(Shape.StrokeProperty, new DynamicResourceExtension("SystemControlErrorTextForegroundBrush"));
            warningIcon.StrokeThickness = 2;
            warningBorder.Child = warningIcon;

            return new Grid
            {
                Width = 120,
                HorizontalAlignment = HorizontalAlignment.Left,
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ShowGridLines = false,
                Children = { textBox, warningBorder }
            };
        }

        /// <summary>
        /// Shows the bound range hint for the stream in small italic text; for example, stream 2
        /// binds Bps2RangeInfo.
        /// </summary>
        private static Label CreateRangeInfoLabel(int stream)
        {
            var label = new Label();
            label.Bind(ContentControl.ContentProperty, new Binding($"Bps{stream}RangeInfo"));
            label.FontSize = 10.5;
            label.FontStyle = FontStyle.Italic;
            return label;
        }

        /// <summary>
        /// LocalizeExtension is asked for its value without a service provider. If it returns a
        /// binding, the content is bound and can update later. Otherwise the returned value is set
        /// once as static content.
        /// </summary>
        private static void SetLocalizedContent(ContentControl control, string key)
        {
            var value = new LocalizeExtension(key).ProvideValue(null!);
            if (value is IBinding binding)
            {
                control.Bind(ContentControl.ContentProperty, binding);
            }
            else
            {
                control.Content = value;
            }
        }
    }

}
