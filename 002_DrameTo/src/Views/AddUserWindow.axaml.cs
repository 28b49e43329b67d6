/*
 * Avalonia window whose code-behind only loads its layout from markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DrameTo.ViewModels;

namespace DrameTo.Views;

public partial class AddUserWindow : Window
{
    public AddUserWindow()
    {
        // Controls declared in markup exist only after this call.
        InitializeComponent();
    }
}
