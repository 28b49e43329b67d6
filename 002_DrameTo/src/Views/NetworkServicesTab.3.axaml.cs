/*
 * Builds the network services tab's view objects in code: two converters, row templates for the
 * port mapping and IP filter grids, and a DDNS provider item template. InitializeComponent runs mw
 * if it is set; otherwise it calls mx with a new root service provider and the control. Each
 * Build_ method takes a service provider and returns a freshly built object. Bindings whose paths
 * start with "#" find named elements, such as the grids and the map mode switch, through the
 * INameScope that CreateNamedBinding reads from that provider, so the provider must supply the
 * right scope.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.Styling;
using DrameTo.Converters;

namespace DrameTo.Views
{
    public partial class NetworkServicesTab : UserControl
    {
        // Compiled-form hooks: mw is an optional populate override (none is set), mx the populate
        // function itself (Populate in NetworkServicesTab.2).
        private static Action<object>? mw = null;
        /// <summary>
        /// Set once when the type initializes, so every control instance goes through the same
        /// Populate delegate.
        /// </summary>
        private static readonly Action<IServiceProvider, NetworkServicesTab> mx = Populate;

        private void InitializeComponent() => InitializeComponent(this);

        /// <summary>
        /// A non-null mw replaces the mx call entirely, so mx never runs for that control. The root
        /// provider is built with a null parent.
        /// </summary>
        private static void InitializeComponent(NetworkServicesTab control)
        {
            if (mw != null)
            {
                mw(control);
                return;
            }
            mx(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), control);
        }

        /// <summary>
        /// Answers INameScope requests with the given scope and passes every other service type to
        /// the parent. A nested build can then resolve "#Name" bindings against a specific scope
        /// and still reach the parent's services.
        /// </summary>
        private sealed class NameScopeProvider(IServiceProvider parent, INameScope nameScope) : IServiceProvider
        {
            public object? GetService(Type serviceType) => serviceType == typeof(INameScope) ? nameScope : parent.GetService(serviceType);
        }

        private partial class XamlClosure_11
        {
            /// <summary>
            /// Each call returns a new converter instance; nothing is shared between uses.
            /// </summary>
            public static object Build_1(IServiceProvider prov)
            {
                return new PortMapModeConverter();
            }

            public static object Build_2(IServiceProvider prov)
            {
                return new PortMapStatusConverter();
            }

            /// <summary>
            /// The check box shows the item's Enable value but is disabled, so the user cannot
            /// toggle it here, even though the binding is declared two-way.
            /// </summary>
            public static object Build_3(IServiceProvider prov)
            {
                var border = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    ZIndex = 2
                };

                var checkBox = new CheckBox();
                border.Child = checkBox;
                checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                // The path is resolved against the check box's DataContext, not against a named
                // element.
                checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("Enable") { Mode = BindingMode.TwoWay });
                checkBox.IsEnabled = false;

                return border;
            }

            public static object Build_4(IServiceProvider prov)
            {
                var border = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    ZIndex = 2
                };

                var textBox = new TextBox();
                border.Child = textBox;
                textBox.VerticalAlignment = VerticalAlignment.Center;
                textBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                textBox.IsEnabled = false;
                // Also disabled. The text box displays OutPort, and the styles below set how it
                // looks while disabled and when validation fails.
                textBox.Bind(TextBox.TextProperty, new Binding("OutPort") { Mode = BindingMode.TwoWay });

                // The selector matches this TextBox itself, so only the disabled state's
                // foreground is overridden.
                var disabledStyle = new Style(x => x.OfType<TextBox>().Class(":disabled"));
                disabledStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)));
                textBox.Styles.Add(disabledStyle);

                // Swaps the validation error template and content template for resources looked up
                // by key at runtime, so errors appear through those resources rather than the
                // theme's default.
                var validationStyle = new Style(x => x.OfType<DataValidationErrors>());
                validationStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new DynamicResourceExtension("TooltipDataValidationContentTemplate")));
                validationStyle.Setters.Add(new Setter(DataValidationErrors.ErrorTemplateProperty, new DynamicResourceExtension("TooltipDataValidationErrorTemplate")));
                textBox.Styles.Add(validationStyle);

                return border;
            }

            public static object Build_5(IServiceProvider prov)
            {
                // ZIndex 10 places these button cells above the ZIndex 2 borders of the other
                // cells.
                var border = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    ZIndex = 10
                };

                // The hover background is painted by the template's PART_ContentPresenter, so the
                // setter targets that part. scale(1.1) enlarges the button slightly while the
                // pointer is over it.
                var pointerOverStyle = new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"));
                pointerOverStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
                pointerOverStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(1.1)")));
                border.Styles.Add(pointerOverStyle);

                // Build_6 has no matching disabled style, so a disabled IP filter button keeps the
                // theme's disabled background.
                var disabledStyle = new Style(x => x.OfType<Button>().Class(":disabled").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"));
                disabledStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
                border.Styles.Add(disabledStyle);

                var panel = new StackPanel();
                border.Child = panel;
                panel.Margin = new Thickness(0, 0, 0, 0);
                panel.HorizontalAlignment = HorizontalAlignment.Center;
                panel.VerticalAlignment = VerticalAlignment.Center;
                panel.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                // The panel follows the IsChecked value of the element named MapModeToggleSwitch,
                // found through the provider's name scope.
                panel.Bind(Visual.IsVisibleProperty, CreateNamedBinding(prov, "#MapModeToggleSwitch.IsChecked"));
                panel.Orientation = Orientation.Horizontal;
                panel.Spacing = 10;

                var editButton = new Button();
                panel.Children.Add(editButton);
                editButton.Width = 20;
                editButton.Height = 20;
                editButton.MinWidth = 20;
                editButton.MinHeight = 20;
                editButton.HorizontalAlignment = HorizontalAlignment.Center;
                editButton.VerticalAlignment = VerticalAlignment.Center;
                editButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                editButton.VerticalContentAlignment = VerticalAlignment.Center;
                editButton.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                // The command comes from the grid's DataContext rather than the row's own
                // DataContext, and the "." parameter passes the row item, so the command knows
                // which mapping to modify.
                editButton.Bind(Button.CommandProperty, CreateNamedBinding(prov, "#PortMappingDataGrid.DataContext.ModifyPortMappingButtonPressedCommand"));
                editButton.Bind(Button.CommandParameterProperty, new Binding("."));
                editButton.Bind(ToolTip.TipProperty, CreateNamedBinding(prov, "#PortMappingDataGrid.DataContext.EditUserButtonTooltip"));

                var image = new Image();
                editButton.Content = image;
                image.MinWidth = 27;
                image.MinHeight = 27;
                image.Margin = new Thickness(0, 0, 0, 0);
                image.HorizontalAlignment = HorizontalAlignment.Center;
                // The stream is disposed when this statement ends, after the Bitmap is built. Each
                // build opens the asset again and creates its own Bitmap.
                using (var iconStream = AssetLoader.Open(new Uri("avares://DrameTo/Assets/Images/edit_small.png")))
                    image.Source = new Bitmap(iconStream);
                image.Stretch = Stretch.Uniform;

                return border;
            }

            /// <summary>
            /// The IP filter row's edit and delete buttons. Like the port mapping edit button, the
            /// commands are reached through the named grid's DataContext and get the row item.
            /// </summary>
            public static object Build_6(IServiceProvider prov)
            {
                var border = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    ZIndex = 10
                };

                var pointerOverStyle = new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"));
                pointerOverStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
                pointerOverStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(1.1)")));
                border.Styles.Add(pointerOverStyle);

                var panel = new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    Orientation = Orientation.Horizontal,
                    Spacing = 10
                };
                border.Child = panel;
                // Children are added in order, so edit sits to the left of delete, 10 apart. Both
                // get the row item as their parameter.
                panel.Children.Add(CreateRowButton(prov, "#IpFilterDataGrid.DataContext.ModifyIpFilterRuleButtonPressedCommand", "edit_small.png"));
                panel.Children.Add(CreateRowButton(prov, "#IpFilterDataGrid.DataContext.DeleteIpFilterRuleButtonPressedCommand", "delete_small.png"));

                return border;
            }

            /// <summary>
            /// The DDNS provider ComboBox item: the provider's name.
            /// </summary>
            public static object Build_7(IServiceProvider prov)
            {
                var textBlock = new TextBlock();
                // ProviderName is read from each item's DataContext.
                textBlock.Bind(TextBlock.TextProperty, new Binding("ProviderName"));
                return textBlock;
            }

            /// <summary>
            /// Builds a 20 by 20 icon button. Its Bitmap comes from the file name appended to the
            /// Images asset folder, and its command is a "#" path bound through the name scope,
            /// with the row item as the parameter. Unlike the Build_5 button, it has zero padding.
            /// </summary>
            private static Button CreateRowButton(IServiceProvider prov, string commandPath, string icon)
            {
                // With "using var", the stream stays open until the method returns, after the
                // Bitmap has been constructed.
                using var iconStream = AssetLoader.Open(new Uri("avares://DrameTo/Assets/Images/" + icon));
                var button = new Button
                {
                    Width = 20,
                    Height = 20,
                    MinWidth = 20,
                    MinHeight = 20,
                    Padding = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    Content = new Image
                    {
                        Source = new Bitmap(iconStream),
                        Stretch = Stretch.Uniform
                    }
                };
                button.Bind(Button.CommandProperty, CreateNamedBinding(prov, commandPath));
                button.Bind(Button.CommandParameterProperty, new Binding("."));
                return button;
            }

            /// <summary>
            /// Sets the binding's NameScope to the scope read from prov. For example,
            /// "#IpFilterDataGrid.DataContext.X" finds IpFilterDataGrid in that scope, then reads
            /// its DataContext, then X. If prov is null, or it returns no INameScope, the weak
            /// reference holds null. The reference is weak, so the binding does not keep the scope
            /// alive.
            /// </summary>
            private static Binding CreateNamedBinding(IServiceProvider prov, string path)
            {
                return new Binding(path)
                {
                    NameScope = new WeakReference<INameScope?>(prov?.GetService(typeof(INameScope)) as INameScope)
                };
            }
        }
    }
}
