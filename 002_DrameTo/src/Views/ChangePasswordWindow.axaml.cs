/*
 * Avalonia window whose constructor builds its controls from the matching XAML markup.
 */
using Avalonia.Controls;
using DrameTo.ViewModels;


namespace DrameTo.Views;

public partial class ChangePasswordWindow : Window
{
    public ChangePasswordWindow()
    {
        this.InitializeComponent();
    }
}
