using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Threading;
using DrameTo.ViewModels;
using BraneTia;
using DrameTo.Localization;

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

    /// <summary>
    /// 位类型选项模板：显示随当前语言更新的位类型名称
    /// </summary>
    private IDataTemplate CreateBitTypeItemTemplate()
    {
        // A new TextBlock and binding are built for each item, so items do not share one binding.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock();
            var multiBinding = new MultiBinding
            {
                Converter = (IMultiValueConverter)this.FindResource("BitTypeToNameConverter")!
            };
            // The empty binding passes the item itself, so the converter's first value is the
            // bit-type option being displayed.
            multiBinding.Bindings.Add(new Binding());
            // Binding to CurrentCulture gives the converter a second input that changes with the
            // language, so the shown name is recomputed when the interface language switches.
            multiBinding.Bindings.Add(new Binding("CurrentCulture")
            {
                Source = LocalizationManager.Instance
            });
            textBlock.Bind(TextBlock.TextProperty, multiBinding);
            return textBlock;
        });
    }
}
