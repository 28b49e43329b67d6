using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using DrameTo.Views;
using BeldaVo;
using static DrameTo.Localization.LocalizationManager;

namespace DrameTo.ViewModels;

// shared base: inherits MVVM CommunityToolkit validation + gives every VM access to the MainWindow,
// the owner window resolver (for dialogs) and the localization helpers.
public class LocalizedObservableValidator : ObservableValidator
{
    /// <summary>
    /// the subscription to the static localization event is weak, so it does not keep a viewmodel
    /// alive once nothing else uses it
    /// </summary>
    protected LocalizedObservableValidator()
    {
        WeakEventHandlerManager.Subscribe<DrameTo.Localization.LocalizationManager, PropertyChangedEventArgs, LocalizedObservableValidator>(Instance, nameof(Instance.PropertyChanged), LocalizationManagerOnPropertyChanged);
    }

    // resolves the MainWindow viewmodel via the app-level WindowManager (falls back to null)
    protected static MainWindowViewModel? GetMainWindowViewModel()
    {
        return App.WindowManager.MainView?.DataContext as MainWindowViewModel;
    }

    // picks the window hosting the control, else the main window
    protected static Window ResolveParentWindow(Control? control)
    {
        // a control not yet attached to a window, or null, resolves to the main window
        return control?.GetVisualRoot() as Window ?? App.WindowManager.MainView;
    }

    // toggles global busy state and disables login while camera communication is in progress
    protected static void SetMainWindowBusy(bool isBusy)
    {
        MainWindowViewModel? mainWindowViewModel = GetMainWindowViewModel();
        if (mainWindowViewModel is null)
        {
            return;
        }

        mainWindowViewModel.CameraActionRequested = isBusy;
        mainWindowViewModel.LoginButtonEnabled = !isBusy;
    }

    // forwards the action status text to the main window viewmodel
    protected static void UpdateActionStatusText(string key, params object?[] args)
    {
        GetMainWindowViewModel()?.UpdateActionStatusText(key, args);
    }

    protected static Task ShowErrorAsync(Exception ex, Window? parent, string? titleOverride = null)
    {
        Window dialogParent = parent ?? App.WindowManager.MainView;
        // with neither a parent nor a main window there is nowhere to show the dialog, so the
        // error is dropped silently
        if (dialogParent is null)
        {
            return Task.CompletedTask;
        }

        string title = titleOverride ?? GetDefaultErrorTitle(ex);
        if (string.IsNullOrWhiteSpace(title))
        {
            // guards against a localization lookup that yields an empty or blank title
            title = "Error";
        }

        return MessageBox.Show(dialogParent,
                               ex.Message,
                               title,
                               MessageBox.MessageBoxButtons.Ok);
    }

    // picks a category title based on exception type; overall fallback is the general error title
    private static string GetDefaultErrorTitle(Exception ex)
    {
        // checks run from most to least specific; FailedToCommunicateException is tested before
        // DalsanixException so a subclass keeps its own title
        if (ex is UserInputException)
        {
            return L("Common.MessageBoxTitle.UserInputError");
        }

        if (ex is FailedToCommunicateException)
        {
            return L("Common.MessageBoxTitle.ConnectionError");
        }

        if (ex is DalsanixException)
        {
            return L("Common.MessageBoxTitle.CameraError");
        }

        return L("Common.MessageBoxTitle.GeneralError");
    }

    // all viewmodels have a L wrapper so bindings + code can call without extra arguments
    protected static string L(string key) => Instance[key];
    protected virtual void OnLocalizationChanged()
    {
    }

    private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(Instance.CurrentCulture))
        {
            // an empty property name tells bindings that every property changed, refreshing all
            // localized text at once
            OnPropertyChanged(string.Empty);
            RefreshValidationErrors();
            OnLocalizationChanged();
        }
    }

    // re-run validators so error strings update to the new locale instead of staying in the old one
    private void RefreshValidationErrors()
    {
        // skipping when there are no errors avoids validating properties the user has not touched
        // yet
        if (!HasErrors)
        {
            return;
        }

        // a property can appear in several results, so names are collected first to validate each
        // only once
        HashSet<string> propertyNames = new(StringComparer.Ordinal);
        foreach (ValidationResult? result in GetErrors().OfType<ValidationResult>())
        {
            if (result is null)
            {
                continue;
            }

            foreach (string? memberName in result.MemberNames)
            {
                if (!string.IsNullOrEmpty(memberName))
                {
                    propertyNames.Add(memberName);
                }
            }
        }

        foreach (string propertyName in propertyNames)
        {
            // only public properties on the runtime type are found; an error named after anything
            // else is left untranslated
            PropertyInfo? property = GetType().GetProperty(propertyName);
            if (property is not null)
            {
                ValidateProperty(property.GetValue(this), propertyName);
            }
        }
    }
}
