using Avalonia.Controls;

namespace DrameTo.Views
{
    public partial class SensorSettingsTab : UserControl
    {
    }
}
