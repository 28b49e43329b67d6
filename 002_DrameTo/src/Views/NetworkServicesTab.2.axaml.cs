/*
 * Builds the whole network-services settings view in code and attaches it to a NetworkServicesTab:
 * a tab control with port mapping, IP filter and DDNS pages, each bound to view-model paths on the
 * inherited DataContext. Populate is the entry point: it creates one NameScope, passes it to every
 * builder, and completes it only after all three tabs are built. Named controls are registered in
 * that scope so that "#Name.Property" element bindings, mostly each page's enable switch driving
 * the visibility of the rest of the page, can resolve through it. Small shared helpers place
 * controls in grids, register names, build element bindings and apply localized text. The Refresh
 * and Apply buttons are created the same way on every page.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using DrameTo.Localization;
using DrameTo.ViewModels;
using BraneTia;
using System;
using System.ComponentModel;

namespace DrameTo.Views;

public partial class NetworkServicesTab : UserControl
{
    /// <summary>
    /// Static, immutable brushes shared by every control this view builds. The hex argument is
    /// ARGB, so TransparentBrush's leading 0x00 alpha draws nothing while still being a non-null
    /// brush that replaces theme backgrounds.
    /// </summary>
    private static readonly IBrush RowHighlightBrush = new ImmutableSolidColorBrush(0xFF585858);
    private static readonly IBrush TransparentBrush = new ImmutableSolidColorBrush(0x00FFFFFF);
    private static readonly IBrush ErrorBrush = new ImmutableSolidColorBrush(0xFFFF0000);

    /// <summary>
    /// Order matters here. Resources are filled before CreatePortMappingTab reads them back. Every
    /// name is registered before the scope is attached to root and completed, and registering a
    /// name in a completed Avalonia NameScope fails.
    /// </summary>
    private static void Populate(IServiceProvider serviceProvider, NetworkServicesTab root)
    {
        var nameScope = new NameScope();
        // The row templates (XamlClosure_11) resolve "#Name" bindings through the provider's name
        // scope, as a compiled form's context would serve it.
        serviceProvider = new NameScopeProvider(serviceProvider, nameScope);

        root.Background = new ImmutableSolidColorBrush(0x1FFFFFFF);
        // Both entries must be IValueConverter instances, because CreatePortMappingTab casts them
        // directly and a different type would throw an InvalidCastException there.
        root.Resources["PortMapModeConverter"] = XamlClosure_11.Build_1(serviceProvider);
        root.Resources["PortMapStatusConverter"] = XamlClosure_11.Build_2(serviceProvider);

        var rootPanel = new Panel { Margin = new Thickness(40, 5, 0, 0) };
        root.Content = rootPanel;

        // Registered even though nothing in this view binds to it by name; the registration makes
        // it reachable through root's name scope.
        var tabControl = Register(nameScope, new TabControl(), "NetworkServicesTabControl");
        rootPanel.Children.Add(tabControl);

        // The tabs appear in the order they are added: port mapping, then IP filter, then DDNS.
        // Only the port mapping builder needs root, because it reads the converters from root's
        // resources.
        tabControl.Items.Add(CreatePortMappingTab(serviceProvider, nameScope, root));
        tabControl.Items.Add(CreateIpFilterTab(serviceProvider, nameScope));
        tabControl.Items.Add(CreateDdnsTab(serviceProvider, nameScope));

        // Attaching the scope to root lets lookups that start from root's tree find the registered
        // names, and the attachment keeps the scope referenced while element bindings hold it only
        // weakly.
        NameScope.SetNameScope(root, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds the port mapping page: an enable switch, an Auto/Manual mode switch, a read-only
    /// table of mappings and the Refresh/Apply buttons. Everything below the enable row is hidden
    /// while PortMappingEnableSwitch is unchecked.
    /// </summary>
    private static TabItem CreatePortMappingTab(IServiceProvider serviceProvider, INameScope nameScope, NetworkServicesTab root)
    {
        // These lookups depend on Populate having stored both keys first; an absent key makes the
        // indexer throw.
        var portMapModeConverter = (IValueConverter)root.Resources["PortMapModeConverter"];
        var portMapStatusConverter = (IValueConverter)root.Resources["PortMapStatusConverter"];

        var tab = CreateTab(serviceProvider, "View.NetworkServicesTab.Tab_PortMapping");
        var content = new StackPanel { Margin = new Thickness(0, 10, 0, 0), Spacing = 10 };
        tab.Content = content;

        var settingsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        content.Children.Add(settingsGrid);

        // The fixed 120 width lines this label column up with the 120-wide labels on the IP filter
        // page.
        var enableLabel = AddToGrid(settingsGrid, new TextBlock { Width = 120, VerticalAlignment = VerticalAlignment.Center }, 0, 0);
        SetLocalized(enableLabel, TextBlock.TextProperty, "View.NetworkServicesTab.Txt_PortMapping", serviceProvider);

        // Two-way, so flipping the switch writes PortMappingSettings.EnableFlag back to the view
        // model as well as showing it.
        AddToGrid(settingsGrid, CreateEnableSwitch(serviceProvider, nameScope, "PortMappingEnableSwitch",
            new Binding("PortMappingSettings.EnableFlag") { Mode = BindingMode.TwoWay }), 0, 1);

        var mapModeLabel = AddToGrid(settingsGrid, new TextBlock
        {
            Margin = new Thickness(0, 5, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        }, 1, 0);
        // Bound by element name rather than to EnableFlag, so the label follows the switch's own
        // IsChecked state directly.
        mapModeLabel.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#PortMappingEnableSwitch.IsChecked"));
        SetLocalized(mapModeLabel, TextBlock.TextProperty, "View.NetworkServicesTab.Txt_MapMode", serviceProvider);

        var mapModeSwitch = AddToGrid(settingsGrid, Register(nameScope, new ToggleSwitch { Margin = new Thickness(0, 5, 0, 0) }, "MapModeToggleSwitch"), 1, 1);
        // The converter maps SelectedPortMapMode to the switch's bool in both directions. With the
        // content keys set below, unchecked shows the Auto label and checked shows the Manual
        // label.
        mapModeSwitch.Bind(ToggleButton.IsCheckedProperty, new Binding("SelectedPortMapMode")
        {
            Converter = portMapModeConverter,
            Mode = BindingMode.TwoWay,
        });
        mapModeSwitch.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#PortMappingEnableSwitch.IsChecked"));
        SetLocalized(mapModeSwitch, ToggleSwitch.OffContentProperty, "Common.Label.Auto", serviceProvider);
        SetLocalized(mapModeSwitch, ToggleSwitch.OnContentProperty, "Common.Label.Manual", serviceProvider);

        var tableGrid = new Grid
        {
            Width = 600,
            Margin = new Thickness(0, 0, 0, 10),
            HorizontalAlignment = HorizontalAlignment.Left,
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        // The header and the mapping table sit together in this grid, so this one binding hides
        // both when port mapping is off.
        tableGrid.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#PortMappingEnableSwitch.IsChecked"));
        content.Children.Add(tableGrid);

        var tableHeader = AddToGrid(tableGrid, new TextBlock
        {
            Margin = new Thickness(0, 0, 0, 10),
            VerticalAlignment = VerticalAlignment.Center,
        }, 0, 0);
        // The header text comes from the view model's PortMapTableHeader, not from a localization
        // key.
        tableHeader.Bind(TextBlock.TextProperty, new Binding("PortMapTableHeader"));

        var dataGrid = AddToGrid(tableGrid, CreateDataGrid(nameScope, "PortMappingDataGrid"), 1, 0);
        dataGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("PortMappingSettings.PortMappingList"));
        // Any cell with the "button" class that also carries the ":error" pseudo-class gets a red
        // border on its template's PART_BorderElement. Only the action column below adds that
        // class, so the style can match only those cells.
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridCell>().Class("button").Class(":error").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters = { new Setter(Border.BorderBrushProperty, ErrorBrush) },
        });

        // The cell content comes from XamlClosure_11.Build_3, called once for each cell the grid
        // realizes. The template ignores its arguments, so the cell's DataContext, the row item,
        // supplies the bindings.
        var enableColumn = new DataGridTemplateColumn
        {
            IsReadOnly = true,
            CellTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_3(serviceProvider)),
        };
        SetLocalized(enableColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_Enable", serviceProvider);
        dataGrid.Columns.Add(enableColumn);

        var portTypeColumn = new DataGridTextColumn { Binding = new Binding("PortName"), IsReadOnly = true };
        SetLocalized(portTypeColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_PortType", serviceProvider);
        dataGrid.Columns.Add(portTypeColumn);

        var outsidePortColumn = new DataGridTemplateColumn
        {
            MinWidth = 120,
            IsReadOnly = true,
            CellTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_4(serviceProvider)),
        };
        SetLocalized(outsidePortColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_OutsidePort", serviceProvider);
        dataGrid.Columns.Add(outsidePortColumn);

        var outsideIpColumn = new DataGridTextColumn { Binding = new Binding("OutPortIP"), IsReadOnly = true };
        SetLocalized(outsideIpColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_OutsideIpAddress", serviceProvider);
        dataGrid.Columns.Add(outsideIpColumn);

        // WorkingFlag is shown through the status converter instead of its raw value, in a fixed
        // 100-pixel column.
        var stateColumn = new DataGridTextColumn
        {
            Width = new DataGridLength(100),
            Binding = new Binding("WorkingFlag") { Converter = portMapStatusConverter },
            IsReadOnly = true,
        };
        SetLocalized(stateColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_State", serviceProvider);
        dataGrid.Columns.Add(stateColumn);

        // A star width makes this last column take whatever remains of the table's 600 pixels
        // after the other columns are sized. Its header is an empty string, so the header cell
        // shows no text.
        var actionColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            Header = "",
            CellTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_5(serviceProvider)),
        };
        // The "button" class is what the error style above and the current/selected cell styles
        // from CreateDataGrid select on.
        actionColumn.CellStyleClasses.Add("button");
        dataGrid.Columns.Add(actionColumn);

        // The names given here must be unique within the shared scope, since CreateActionButton
        // registers them and the refresh button later finds itself by that name.
        content.Children.Add(CreateButtonPanel(serviceProvider, nameScope,
            "PortMapRefreshButton", "RefreshPortMappingSettingsButtonPressedCommand",
            "PortMapApplyButton", "ApplyPortMappingSettingsButtonPressedCommand"));

        return tab;
    }

    /// <summary>
    /// Builds the IP filter page: an enable switch, a rule-type combo box, a titled rule table, an
    /// Add New Rule button and the Refresh/Apply buttons. Everything except the enable row is shown
    /// only while IpFilterEnableSwitch is checked.
    /// </summary>
    private static TabItem CreateIpFilterTab(IServiceProvider serviceProvider, INameScope nameScope)
    {
        var tab = CreateTab(serviceProvider, "View.NetworkServicesTab.Tab_IpFilter");
        var content = new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            VerticalAlignment = VerticalAlignment.Stretch,
            Spacing = 10,
        };
        tab.Content = content;

        var enableGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        content.Children.Add(enableGrid);

        var enableLabel = AddToGrid(enableGrid, new TextBlock { Width = 120, VerticalAlignment = VerticalAlignment.Center }, 0, 0);
        SetLocalized(enableLabel, TextBlock.TextProperty, "View.NetworkServicesTab.Txt_IpFilter", serviceProvider);

        // No Mode is set, so this binding uses IsChecked's default binding mode, unlike the port
        // mapping switch, which asks for TwoWay explicitly.
        AddToGrid(enableGrid, CreateEnableSwitch(serviceProvider, nameScope, "IpFilterEnableSwitch",
            new Binding("IpFilterSettings.Enable")), 0, 1);

        var ruleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        // Hides the rule-type row and the table title together. The table and the add button bind
        // the same switch separately, because they are children of the page panel, not of this
        // grid.
        ruleGrid.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#IpFilterEnableSwitch.IsChecked"));
        content.Children.Add(ruleGrid);

        var ruleTypeLabel = AddToGrid(ruleGrid, new TextBlock { Width = 120, VerticalAlignment = VerticalAlignment.Center }, 0, 0);
        SetLocalized(ruleTypeLabel, TextBlock.TextProperty, "View.NetworkServicesTab.Txt_RuleType", serviceProvider);

        var ruleTypeComboBox = AddToGrid(ruleGrid, new ComboBox { Width = 120, Background = TransparentBrush }, 0, 1);
        ruleTypeComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilterListOptions"));
        // The items come from FilterListOptions, and the chosen item is written back to
        // SelectedFilterList. TableTitle and IpFilterItems are bound separately, so any link
        // between the selection and them lives in the view model.
        ruleTypeComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedFilterList") { Mode = BindingMode.TwoWay });

        var tableTitle = AddToGrid(ruleGrid, new TextBlock
        {
            Margin = new Thickness(0, 15, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        }, 1, 0);
        // Spans both columns so the longer list titles are not cut at the label width.
        Grid.SetColumnSpan(tableTitle, 2);
        tableTitle.Bind(TextBlock.TextProperty, new Binding("TableTitle"));

        // Unlike the port mapping table, this grid is placed directly in the page panel, so width
        // and visibility are set on the grid itself.
        var dataGrid = CreateDataGrid(nameScope, "IpFilterDataGrid");
        dataGrid.Width = 600;
        dataGrid.VerticalAlignment = VerticalAlignment.Stretch;
        dataGrid.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#IpFilterEnableSwitch.IsChecked"));
        dataGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("IpFilterItems"));
        // Sets the stroke of the focused cell's FocusVisual rectangle to the transparent brush, so
        // focusing a cell draws no outline.
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridCell>().Class(":focus").Template().OfType<Rectangle>().Name("FocusVisual"))
        {
            Setters = { new Setter(Shape.StrokeProperty, TransparentBrush) },
        });
        content.Children.Add(dataGrid);

        var beginColumn = new DataGridTextColumn { Binding = new Binding("Begin"), IsReadOnly = true };
        SetLocalized(beginColumn, DataGridColumn.HeaderProperty, "Common.Label.BeginIpAddress", serviceProvider);
        dataGrid.Columns.Add(beginColumn);

        var endColumn = new DataGridTextColumn { Binding = new Binding("End"), IsReadOnly = true };
        SetLocalized(endColumn, DataGridColumn.HeaderProperty, "Common.Label.EndIpAddress", serviceProvider);
        dataGrid.Columns.Add(endColumn);

        var descriptionColumn = new DataGridTextColumn
        {
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            Binding = new Binding("Description"),
            IsReadOnly = true,
        };
        SetLocalized(descriptionColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_Description", serviceProvider);
        dataGrid.Columns.Add(descriptionColumn);

        // The only editable-looking column here. Its cells come from Build_6 and carry the
        // "button" class for the shared cell highlight styles.
        var actionsColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(80),
            CellTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_6(serviceProvider)),
        };
        actionsColumn.CellStyleClasses.Add("button");
        SetLocalized(actionsColumn, DataGridColumn.HeaderProperty, "View.NetworkServicesTab.Col_Actions", serviceProvider);
        dataGrid.Columns.Add(actionsColumn);

        var addRuleButton = new Button
        {
            Width = 120,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        // The command resolves on the view model. IsEnabled follows NetworkServiceButtonsEnabled,
        // the same flag that disables the Refresh/Apply panel, so all three buttons enable and
        // disable together.
        addRuleButton.Bind(Button.CommandProperty, new Binding("AddNewIpFilterRuleButtonPressedCommand"));
        SetLocalized(addRuleButton, ContentControl.ContentProperty, "View.NetworkServicesTab.Btn_AddNewRule", serviceProvider);
        addRuleButton.Bind(InputElement.IsEnabledProperty, new Binding("NetworkServiceButtonsEnabled"));
        addRuleButton.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#IpFilterEnableSwitch.IsChecked"));
        content.Children.Add(addRuleButton);

        content.Children.Add(CreateButtonPanel(serviceProvider, nameScope,
            "IpFilterRefreshButton", "RefreshIpFilterSettingsButtonPressedCommand",
            "IpFilterApplyButton", "ApplyIpFilterSettingsButtonPressedCommand"));

        return tab;
    }

    /// <summary>
    /// Builds the DDNS page as a 340-wide, six-row form. Row 0 holds the always-visible enable
    /// switch. Rows 1 to 5 hold provider, network card, host name, account and password, each label
    /// and field hidden while DdnsEnableSwitch is unchecked.
    /// </summary>
    private static TabItem CreateDdnsTab(IServiceProvider serviceProvider, INameScope nameScope)
    {
        var tab = CreateTab(serviceProvider, "View.NetworkServicesTab.Tab_Ddns");
        var content = new StackPanel
        {
            Width = 340,
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            Spacing = 10,
        };
        tab.Content = content;

        // The first column is fixed at 180 pixels for labels, and the star column gives fields the
        // rest of the 340-pixel panel, about 160 pixels before margins.
        var settingsGrid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            ColumnDefinitions = new ColumnDefinitions("180,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto"),
            ShowGridLines = false,
        };
        content.Children.Add(settingsGrid);

        var enableLabel = AddToGrid(settingsGrid, new TextBlock { VerticalAlignment = VerticalAlignment.Center }, 0, 0);
        SetLocalized(enableLabel, TextBlock.TextProperty, "View.NetworkServicesTab.Txt_Ddns", serviceProvider);

        // The switch binds to ActiveDdns.Enable, while the provider list comes from
        // DdnsSettings.DdnsProvider. Both paths hang off DdnsSettings.
        AddToGrid(settingsGrid, CreateEnableSwitch(serviceProvider, nameScope, "DdnsEnableSwitch",
            new Binding("DdnsSettings.ActiveDdns.Enable")), 0, 1);

        AddDdnsLabel(serviceProvider, nameScope, settingsGrid, 1, "View.NetworkServicesTab.Txt_Provider");
        var providerComboBox = AddToGrid(settingsGrid, new ComboBox
        {
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = TransparentBrush,
        }, 1, 1);
        providerComboBox.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#DdnsEnableSwitch.IsChecked"));
        providerComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("DdnsSettings.DdnsProvider.ProviderList"));
        // The selection is bound by index, not by item, so SelectedDdnsProviderIndex must stay
        // within the range of ProviderList, with -1 meaning no selection.
        providerComboBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedDdnsProviderIndex") { Mode = BindingMode.TwoWay });
        // Each provider entry is drawn by Build_7, with the list item as the entry's DataContext.
        providerComboBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_7(serviceProvider));

        AddDdnsLabel(serviceProvider, nameScope, settingsGrid, 2, "View.NetworkServicesTab.Txt_NetworkCardName");
        // The network card name is display-only: a TextBlock with a one-way default binding,
        // unlike the editable rows below it.
        var netCardName = AddToGrid(settingsGrid, new TextBlock
        {
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = TransparentBrush,
        }, 2, 1);
        netCardName.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#DdnsEnableSwitch.IsChecked"));
        netCardName.Bind(TextBlock.TextProperty, new Binding("DdnsSettings.ActiveDdns.NetCardName"));

        // Host name and account are plain two-way text boxes. AddDdnsTextBox adds the same top
        // margin and visibility binding the labels get, so the columns stay aligned row by row.
        AddDdnsLabel(serviceProvider, nameScope, settingsGrid, 3, "View.NetworkServicesTab.Txt_HostName");
        AddDdnsTextBox(nameScope, settingsGrid, 3, "DdnsSettings.ActiveDdns.DomainName");

        AddDdnsLabel(serviceProvider, nameScope, settingsGrid, 4, "View.NetworkServicesTab.Txt_Account");
        AddDdnsTextBox(nameScope, settingsGrid, 4, "DdnsSettings.ActiveDdns.Accounts");

        AddDdnsLabel(serviceProvider, nameScope, settingsGrid, 5, "Common.Label.Password");
        // The password row is a horizontal panel, so the reveal button can sit beside the text box
        // inside the grid's single field cell.
        var passwordPanel = AddToGrid(settingsGrid, new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        }, 5, 1);
        passwordPanel.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#DdnsEnableSwitch.IsChecked"));
        passwordPanel.Orientation = Orientation.Horizontal;

        // The box is 160 wide and masks input with '*'. The show-password button's negative left
        // margin pulls it back over the right end of this box.
        var passwordBox = new TextBox
        {
            Width = 160,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = TransparentBrush,
            PasswordChar = '*',
        };
        // The password is revealed only while ShowPasswordButton is held down, because IsPressed
        // drops back to false on release. The name is registered two lines below, through the same
        // scope, before Populate completes it.
        passwordBox.Bind(TextBox.RevealPasswordProperty, ElementBinding(nameScope, "#ShowPasswordButton.IsPressed"));
        passwordBox.Bind(TextBox.TextProperty, new Binding("DdnsSettings.ActiveDdns.Password") { Mode = BindingMode.TwoWay });
        passwordPanel.Children.Add(passwordBox);

        passwordPanel.Children.Add(CreateShowPasswordButton(nameScope));

        content.Children.Add(CreateButtonPanel(serviceProvider, nameScope,
            "DdnsRefreshButton", "RefreshDdnsSettingsButtonPressedCommand",
            "DdnsApplyButton", "ApplyDdnsSettingsButtonPressedCommand"));

        return tab;
    }

    /// <summary>
    /// Builds the small press-and-hold reveal button. It is not focusable, so clicking it leaves
    /// keyboard focus in the password box, and its styles keep every state's background transparent
    /// while scaling the icon.
    /// </summary>
    private static Button CreateShowPasswordButton(INameScope nameScope)
    {
        var button = Register(nameScope, new Button
        {
            Height = 14,
            MinHeight = 14,
            Margin = new Thickness(-30, 4, 0, 0),
            Padding = new Thickness(0, -2, 0, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Background = TransparentBrush,
            Focusable = false,
        }, "ShowPasswordButton");

        // On hover the icon grows to 110 percent. The transition style below animates the change
        // over 100 ms instead of jumping.
        button.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, TransparentBrush),
                new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(1.1)")),
            },
        });
        button.Styles.Add(new Style(x => x.OfType<Button>().Class(":disabled").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, TransparentBrush) },
        });
        // This style has no state selector, so the transition is present in every state and also
        // animates the return to normal scale when hover or press ends.
        button.Styles.Add(new Style(x => x.OfType<Button>().Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(Animatable.TransitionsProperty, new Transitions
                {
                    new TransformOperationsTransition
                    {
                        Property = Visual.RenderTransformProperty,
                        Duration = TimeSpan.FromMilliseconds(100),
                    },
                }),
            },
        });
        // Pressing shrinks the icon to 98 percent, which shows as a slight push-in after the hover
        // enlargement.
        button.Styles.Add(new Style(x => x.OfType<Button>().Class(":pressed").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, TransparentBrush),
                new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(0.98)")),
            },
        });

        // The stream is disposed when the method returns, after the Bitmap has been created from
        // it. A missing asset makes AssetLoader.Open throw while the view is being built.
        using var iconStream = AssetLoader.Open(new Uri("avares://DrameTo/Assets/Images/show_password_white.png"));
        button.Content = new Image
        {
            Source = new Bitmap(iconStream),
            Stretch = Stretch.Uniform,
        };

        return button;
    }

    /// <summary>
    /// Places a localized label in column 0 of the given DDNS row. Its visibility is tied to
    /// DdnsEnableSwitch, so any row added through this helper hides with the rest of the form.
    /// </summary>
    private static void AddDdnsLabel(IServiceProvider serviceProvider, INameScope nameScope, Grid grid, int row, string key)
    {
        var label = AddToGrid(grid, new TextBlock
        {
            Margin = new Thickness(0, 10, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        }, row, 0);
        label.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#DdnsEnableSwitch.IsChecked"));
        SetLocalized(label, TextBlock.TextProperty, key, serviceProvider);
    }

    /// <summary>
    /// Places a two-way text box in column 1 of the given row, bound to the view-model path passed
    /// in, such as "DdnsSettings.ActiveDdns.DomainName", and hidden with the DDNS form.
    /// </summary>
    private static void AddDdnsTextBox(INameScope nameScope, Grid grid, int row, string path)
    {
        var textBox = AddToGrid(grid, new TextBox
        {
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = TransparentBrush,
        }, row, 1);
        textBox.Bind(Visual.IsVisibleProperty, ElementBinding(nameScope, "#DdnsEnableSwitch.IsChecked"));
        textBox.Bind(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay });
    }

    /// <summary>
    /// Creates a page with a localized header. The 16-point font is set on the TabItem itself.
    /// </summary>
    private static TabItem CreateTab(IServiceProvider serviceProvider, string headerKey)
    {
        var tab = new TabItem { FontSize = 16 };
        SetLocalized(tab, HeaderedContentControl.HeaderProperty, headerKey, serviceProvider);
        return tab;
    }

    /// <summary>
    /// Shared by all three pages. The switch is registered under the given name so that the page's
    /// other controls can bind their visibility to "#name.IsChecked", and the caller supplies the
    /// IsChecked binding and its mode.
    /// </summary>
    private static ToggleSwitch CreateEnableSwitch(IServiceProvider serviceProvider, INameScope nameScope, string name, Binding isCheckedBinding)
    {
        var toggleSwitch = Register(nameScope, new ToggleSwitch { VerticalAlignment = VerticalAlignment.Center }, name);
        toggleSwitch.Bind(ToggleButton.IsCheckedProperty, isCheckedBinding);
        SetLocalized(toggleSwitch, ToggleSwitch.OffContentProperty, "View.NetworkServicesTab.Toggle_Disabled", serviceProvider);
        SetLocalized(toggleSwitch, ToggleSwitch.OnContentProperty, "View.NetworkServicesTab.Toggle_Enabled", serviceProvider);
        return toggleSwitch;
    }

    /// <summary>
    /// Creates a registered, fixed-layout table. Columns come only from callers, and sorting,
    /// reordering and resizing are turned off. The vertical scroll bar is disabled, so the table
    /// shows its rows at full height inside the page's stack panel.
    /// </summary>
    private static DataGrid CreateDataGrid(INameScope nameScope, string name)
    {
        var dataGrid = Register(nameScope, new DataGrid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            AutoGenerateColumns = false,
            CanUserReorderColumns = false,
            CanUserResizeColumns = false,
            CanUserSortColumns = false,
            Focusable = false,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            IsTabStop = false,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        }, name);

        // Selected and hovered rows, and rows in both states, all get the same fill, so hover and
        // selection look alike. Opacity is forced to 1 for the selected state.
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":selected").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters =
            {
                new Setter(Shape.FillProperty, RowHighlightBrush),
                new Setter(Visual.OpacityProperty, 1d),
            },
        });
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":pointerover").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters = { new Setter(Shape.FillProperty, RowHighlightBrush) },
        });
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridRow>().Class(":selected").Class(":pointerover").Template().OfType<Rectangle>().Name("BackgroundRectangle"))
        {
            Setters = { new Setter(Shape.FillProperty, RowHighlightBrush) },
        });
        // Cells with the "button" class paint their inner borders with the highlight brush when
        // current, or when selected and hovered, so action cells match the row highlight above.
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridCell>().Class("button").Class(":current").Descendant().OfType<Border>())
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, RowHighlightBrush),
                new Setter(Visual.OpacityProperty, 1d),
            },
        });
        dataGrid.Styles.Add(new Style(x => x.OfType<DataGridCell>().Class("button").Class(":selected").Class(":pointerover").Descendant().OfType<Border>())
        {
            Setters = { new Setter(Border.BackgroundProperty, RowHighlightBrush) },
        });

        return dataGrid;
    }

    /// <summary>
    /// Builds a Refresh/Apply pair for one page. Binding IsEnabled on the panel disables both
    /// buttons at once through inheritance whenever NetworkServiceButtonsEnabled is false.
    /// </summary>
    private static StackPanel CreateButtonPanel(IServiceProvider serviceProvider, INameScope nameScope,
        string refreshName, string refreshCommand, string applyName, string applyCommand)
    {
        var panel = new StackPanel { Margin = new Thickness(0) };
        panel.Bind(InputElement.IsEnabledProperty, new Binding("NetworkServiceButtonsEnabled"));
        panel.Orientation = Orientation.Horizontal;
        panel.Spacing = 10;

        var refreshButton = CreateActionButton(nameScope, refreshName, refreshCommand);
        // The refresh button finds itself by its registered name, so the command receives the
        // button as its parameter. This depends on CreateActionButton having registered
        // refreshName in the same scope.
        refreshButton.Bind(Button.CommandParameterProperty, ElementBinding(nameScope, "#" + refreshName));
        SetLocalized(refreshButton, ContentControl.ContentProperty, "Common.Button.Refresh", serviceProvider);
        panel.Children.Add(refreshButton);

        var applyButton = CreateActionButton(nameScope, applyName, applyCommand);
        // The apply button reaches the same result, itself as the command parameter, through a
        // Self relative source instead of a name lookup.
        applyButton.Bind(Button.CommandParameterProperty, new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
        SetLocalized(applyButton, ContentControl.ContentProperty, "Common.Button.Apply", serviceProvider);
        panel.Children.Add(applyButton);

        return panel;
    }

    /// <summary>
    /// Creates a registered, 100-wide button whose Command binds to the view-model property named
    /// by commandPath, for example "ApplyDdnsSettingsButtonPressedCommand".
    /// </summary>
    private static Button CreateActionButton(INameScope nameScope, string name, string commandPath)
    {
        var button = Register(nameScope, new Button
        {
            Width = 100,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        }, name);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Sets the control's Name and registers it under that same name, so the two always match. Each
    /// name must be unique within the shared scope.
    /// </summary>
    private static T Register<T>(INameScope nameScope, T control, string name) where T : StyledElement
    {
        control.Name = name;
        nameScope.Register(name, control);
        return control;
    }

    /// <summary>
    /// Returns the control with its own type, so callers can keep configuring it after placing it,
    /// for example mapModeLabel at row 1, column 0.
    /// </summary>
    private static T AddToGrid<T>(Grid grid, T control, int row, int column) where T : Control
    {
        grid.Children.Add(control);
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        return control;
    }

    /// <summary>
    /// Paths start with "#Name" and resolve against the given scope. The binding's NameScope
    /// property takes a weak reference, so the scope's lifetime depends on root holding it after
    /// SetNameScope, not on the bindings.
    /// </summary>
    private static Binding ElementBinding(INameScope nameScope, string path)
    {
        return new Binding(path) { NameScope = new WeakReference<INameScope>(nameScope) };
    }

    /// <summary>
    /// Resolves a localization key through LocalizeExtension using the wrapped service provider.
    /// The result is applied by binding or by a plain value, depending on what the extension
    /// returns.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        object value = new LocalizeExtension(key).ProvideValue(serviceProvider);
        // A binding result keeps the target updated when the extension's source changes. Any other
        // result is set once as a fixed value.
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
