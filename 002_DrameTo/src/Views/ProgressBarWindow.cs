/*
 * An Avalonia window whose constructor only builds its declared content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace DrameTo.Views
{
    public partial class ProgressBarWindow : Window
    {
        public ProgressBarWindow() { 
            // Builds the window's markup-declared controls; they do not exist before this call.
            InitializeComponent(); 
        }
    }
}
