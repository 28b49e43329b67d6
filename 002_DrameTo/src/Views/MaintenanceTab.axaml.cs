namespace DrameTo.Views
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Markup.Xaml;

    /// <summary>
    /// Device maintenance page
    /// </summary>
    public partial class MaintenanceTab : UserControl
    {
        /// <summary>
        /// Create an instance of MaintenanceTab
        /// </summary>
        public MaintenanceTab()
        {
            // Loads the paired XAML markup; the named buttons passed as command parameters exist
            // only after this call.
            this.InitializeComponent();
        }
    }
}
