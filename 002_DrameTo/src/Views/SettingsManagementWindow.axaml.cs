using Avalonia.Controls;

namespace DrameTo.Views
{
    /// <summary>
    /// Window for managing application settings import/export.
    /// </summary>
    public partial class SettingsManagementWindow : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsManagementWindow()
        {
            // Loads the AXAML layout; this constructor never sets the DataContext its bindings
            // read from.
            InitializeComponent();
        }
    }
}
