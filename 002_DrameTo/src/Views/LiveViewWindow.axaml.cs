/*
 * Keeps a LiveViewWindowViewModel as this window's data context, tells it when the window opens,
 * and forwards self-clean clicks to it.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DrameTo.ViewModels;

namespace DrameTo.Views;

public partial class LiveViewWindow : Window
{
    public LiveViewWindow()
    {
        InitializeComponent();

        // A context already set by InitializeComponent is kept. Only a null context gets a new
        // model.
        if (DataContext == null)
        {
            DataContext = new LiveViewWindowViewModel();
        }

        // OnLiveViewOpened runs once the window is shown, not during construction.
        Opened += LiveViewWindow_Opened;
    }

    private void LiveViewWindow_Opened(object? sender, EventArgs e)
    {
        if (DataContext is LiveViewWindowViewModel vm)
        {
            vm.OnLiveViewOpened();
        }
    }

    private async void OnSelfCleanClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as LiveViewWindowViewModel;
        // If the context was cleared or replaced by another type, a new model is installed so the
        // click still reaches one.
        if (vm == null)
        {
            vm = new LiveViewWindowViewModel();
            DataContext = vm;
        }
        await vm.OnSelfCleanTrigger();
    }
}
