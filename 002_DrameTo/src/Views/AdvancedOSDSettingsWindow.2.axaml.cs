/*
 * Registers three multi-value converters in the window's resources under string keys, then builds
 * item templates that look those converters up by the same keys. Each template renders an item as
 * a TextBlock whose text the converter computes from the item and the current culture.
 * Registration must run before any template builds an item, because the lookup happens at build
 * time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using DrameTo.Converters;
using DrameTo.Localization;

namespace DrameTo.Views
{
    /// <summary>
    /// 高级OSD设置窗口（使用绝对定位显示）
    /// </summary>
    public partial class AdvancedOSDSettingsWindow : Window
    {
        /// <summary>
        /// 注册OSD字体大小、透明度和对齐转换器资源
        /// </summary>
        private void RegisterOsdConverterResources()
        {
            // Each key must match the string passed to CreateLocalizedItemTemplate, or the lookup
            // finds nothing.
            Resources["OSDFontSizeConverter"] = new OSDFontSizeConverter();
            Resources["OSDFontTransparencyConverter"] = new OSDFontTransparencyConverter();
            Resources["OSDFontAlignmentConverter"] = new OSDFontAlignmentConverter();
        }

        /// <summary>
        /// 字体大小选项模板（随语言切换刷新）
        /// </summary>
        private IDataTemplate CreateFontSizeItemTemplate()
        {
            return CreateLocalizedItemTemplate("OSDFontSizeConverter");
        }

        /// <summary>
        /// 字体对齐选项模板（随语言切换刷新）
        /// </summary>
        private IDataTemplate CreateFontAlignmentItemTemplate()
        {
            return CreateLocalizedItemTemplate("OSDFontAlignmentConverter");
        }

        private IDataTemplate CreateFontTransparencyItemTemplate() => CreateLocalizedItemTemplate("OSDFontTransparencyConverter");

        /// <summary>
        /// 创建文本由转换器根据当前项和当前语言生成的选项模板
        /// </summary>
        private IDataTemplate CreateLocalizedItemTemplate(string converterKey)
        {
            return new FuncDataTemplate<object>((item, _) =>
            {
                var textBlock = new TextBlock();

                var multiBinding = new MultiBinding
                {
                    Converter = this.FindResource(converterKey) as IMultiValueConverter
                };
                // A path-less Binding yields the TextBlock's DataContext, which is the item the
                // template is showing.
                multiBinding.Bindings.Add(new Binding());
                // The culture is the second converter input, so the text is recomputed whenever
                // this property reports a change.
                multiBinding.Bindings.Add(new Binding("CurrentCulture")
                {
                    Source = LocalizationManager.Instance
                });

                textBlock.Bind(TextBlock.TextProperty, multiBinding);
                return textBlock;
            });
        }
    }
}
