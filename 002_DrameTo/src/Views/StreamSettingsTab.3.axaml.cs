using Avalonia.Controls;

namespace DrameTo.Views;

/// <summary>
/// 视频流设置标签页视图
/// </summary>
public partial class StreamSettingsTab : UserControl
{
    /// <summary>
    /// The tab has no markup: its layout is built in code.
    /// </summary>
    private void InitializeComponent() => BuildLayout();
}
