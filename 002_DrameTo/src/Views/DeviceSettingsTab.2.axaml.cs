using Avalonia.Controls;

namespace DrameTo.Views
{
    public partial class DeviceSettingsTab : UserControl
    {
        /// <summary>
        /// Builds the controls declared in the matching markup, so its resources and bindings exist
        /// once this returns.
        /// </summary>
        public DeviceSettingsTab()
        {
            InitializeComponent();
        }
    }
}
