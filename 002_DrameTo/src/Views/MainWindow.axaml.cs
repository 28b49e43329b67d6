using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace DrameTo.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The login dialog opens over the main window as soon as it is shown.
            Opened += (s, e) => App.WindowManager.OpenLoginWindow();

            // A language change alters the texts, but the window does not always lay them out again
            // (tab headers kept the previous language's widths), so everything is measured anew.
            Localization.LocalizationManager.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Localization.LocalizationManager.CurrentCulture))
                    Dispatcher.UIThread.Post(() => { foreach (var control in this.GetVisualDescendants().OfType<Layoutable>()) control.InvalidateMeasure(); }, DispatcherPriority.Background);
            };
        }

        /// <summary>
        /// The device settings tab's view while it is on the page; null while another tab is shown.
        /// </summary>
        public DeviceSettingsTab? DeviceTabControl => MainTabControl.GetVisualDescendants().OfType<DeviceSettingsTab>().FirstOrDefault();

        public async Task SwitchTabs(int targetTabIndex)
        {
            await Dispatcher.UIThread.InvokeAsync(() => MainTabControl.SelectedIndex = targetTabIndex);
        }
    }
}
