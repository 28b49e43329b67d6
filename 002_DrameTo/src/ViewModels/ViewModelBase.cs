/*
 * Base class shared by the view models. It subscribes weakly to the localization manager, so a
 * culture change re-raises every binding through a blank-name property change and calls a virtual
 * hook. It also provides static helpers that reach the main window's view model, set its busy
 * state and status text, and show error boxes titled by exception type.
 */
using Avalonia.Controls;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using DrameTo.Localization;
using DrameTo.Views;
using BeldaVo;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace DrameTo.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
        protected ViewModelBase()
        {
            // Weak, so the static localization event does not keep every view model alive.
            WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, ViewModelBase>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), LocalizationManagerOnPropertyChanged);
        }

        protected static MainWindowViewModel? GetMainWindowViewModel() 
            => App.WindowManager.MainView?.DataContext as MainWindowViewModel;

        /// <summary>
        /// Uses the control's visual root when that root is a Window. Otherwise, including when no
        /// control is given, it falls back to the main view.
        /// </summary>
        protected static Window? ResolveParentWindow(Control? control) 
            => control?.GetVisualRoot() as Window ?? App.WindowManager.MainView;

        /// <summary>
        /// A busy main window has its login button disabled. This does nothing while the main
        /// window view model is missing.
        /// </summary>
        protected static void SetMainWindowBusy(bool isBusy)
        {
            var mainWindow = GetMainWindowViewModel();
            if (mainWindow is null) return;

            mainWindow.CameraActionRequested = isBusy;
            mainWindow.LoginButtonEnabled = !isBusy;
        }

        protected static void UpdateActionStatusText(string key, params object?[] args) 
            => GetMainWindowViewModel()?.UpdateActionStatusText(key, args);

        /// <summary>
        /// Returns without showing anything when neither the parent nor the main view exists. The
        /// override title wins over the default, and a blank title becomes "Error".
        /// </summary>
        protected static async Task ShowErrorAsync(Exception ex, Window? parent, string? titleOverride = null)
        {
            var owner = parent ?? App.WindowManager.MainView;
            if (owner is null) return;

            var title = titleOverride ?? GetDefaultErrorTitle(ex);
            if (string.IsNullOrWhiteSpace(title))
                title = "Error";
            await MessageBox.Show(owner, ex.Message, title, MessageBox.MessageBoxButtons.Ok);
        }

        protected static string L(string key) => LocalizationManager.Instance[key];

        /// <summary>
        /// Matches on the message ending, ignoring case. For example, "Current user returned an
        /// empty response." matches.
        /// </summary>
        protected static bool IsEmptyResponseException(Exception ex)
            => ex is DalsanixException && ex.Message.EndsWith("returned an empty response.", StringComparison.OrdinalIgnoreCase);

        protected virtual void OnLocalizationChanged()
        {
        }

        /// <summary>
        /// Types are checked in this order, and the first match picks the title key. Any other
        /// exception gets the general title.
        /// </summary>
        private static string? GetDefaultErrorTitle(Exception ex)
        {
            if (ex is UserInputException)
                return L("Common.MessageBoxTitle.UserInputError");
            if (ex is FailedToCommunicateException)
                return L("Common.MessageBoxTitle.ConnectionError");
            if (ex is DalsanixException)
                return L("Common.MessageBoxTitle.CameraError");
            return L("Common.MessageBoxTitle.GeneralError");
        }

        private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null or empty name (all properties) or a CurrentCulture change counts.
            // OnPropertyChanged(string.Empty) makes bindings re-read every property, including
            // getters built on L.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(LocalizationManager.CurrentCulture))
            {
                OnPropertyChanged(string.Empty);
                OnLocalizationChanged();
            }
        }
    }
}
