/*
 * Code-behind for an Avalonia window that does nothing beyond loading its XAML layout when
 * constructed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using DrameTo.ViewModels;

namespace DrameTo.Views
{
    public partial class ModifyUserWindow : Window
    {
        public ModifyUserWindow()
        {
            InitializeComponent();
        }
    }
}
