/*
 * Observable model of one on-screen text overlay, whose generated properties raise change
 * notifications for bound views. The parameterless constructor chains to the full one with
 * defaults: font size 32, alignment 0, preview font size 7.75 and preview margins of -2 on the
 * left and top. Neither constructor sets BorderWidth, so it stays 0 until it is assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia;

namespace DrameTo.Models
{
    public partial class OSDOverlay : ObservableObject
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private string name;
        [ObservableProperty]
        private bool enabled;
        [ObservableProperty]
        private string text;
        [ObservableProperty]
        private int fontSize;
        [ObservableProperty]
        private double previewFontSize;
        [ObservableProperty]
        private Thickness previewMargins;
        [ObservableProperty]
        private int fontAlignment;
        [ObservableProperty]
        private double borderWidth;

        public OSDOverlay() : this(0, string.Empty, false, string.Empty, 32, 0, 7.75, new Thickness(-2, -2, 0, 0))
        {
            
        }

        public OSDOverlay(int id, string name, bool enabled, string text, int fontSize, int fontAlignment, double previewFontSize, Thickness previewMargins)
        {
            Id = id;
            Name = name;
            Enabled = enabled;
            Text = text;
            FontSize = fontSize;
            PreviewFontSize = previewFontSize;
            FontAlignment = fontAlignment;
            PreviewMargins = previewMargins;
        }

        /// <summary>
        /// The generated FontSize setter already raises PropertyChanged, and this hook raises
        /// FontSize's notification again after each change.
        /// </summary>
        partial void OnFontSizeChanged(int value)
        {
            OnPropertyChanged(nameof(FontSize));
        }
    }
}
