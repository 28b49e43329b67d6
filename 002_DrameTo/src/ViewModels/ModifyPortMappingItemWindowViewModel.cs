/*
 * View model for a dialog that edits the enabled flag and outer port of one port mapping entry.
 * The constructor copies the entry's values into editable properties and records the entry's
 * position in the main window's port mapping list. The OK command parses the port text, stores the
 * entry back at that position, applies the edits to it and raises OnRequestClose. Cancel raises
 * the same event without touching the entry. Failures during OK are logged and shown in a message
 * box.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Validation;
using static BraneTia.PortMappingSettings;
namespace DrameTo.ViewModels
{
    public partial class ModifyPortMappingItemWindowViewModel : LocalizedObservableValidator
    {
        #region MemberVariables

        private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private int index = -1;
        /// <summary>
        /// Holds the parsed port and is set only when IsValidUserInput succeeds; the OK command
        /// then copies it to the entry.
        /// </summary>
        private int outPortInt = -1;

        #endregion
        #region ObservableProperties
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Title))]
        private PortMappingItem item;

        [ObservableProperty]
        private bool isEnabled;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "ViewModel_ModifyPortMappingItemWindowViewModel_Validation_OutPortRequired")]
        [ValidInteger(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "ViewModel_ModifyPortMappingItemWindowViewModel_Validation_OutPortInvalid")]
        private string outPort = string.Empty;

        [ObservableProperty]
        private bool isApplyButtonEnabled = true;

        #endregion
        #region Events

        public event EventHandler OnRequestClose;

        #endregion
        #region Properties

        public int Index
        {
            get => index;
            private set => index = value;
        }

        public int OutPortInt
        {
            get => outPortInt;
            private set => outPortInt = value;
        }

        public string Title
        {
            // Raised again whenever Item changes, because of the NotifyPropertyChangedFor
            // attribute on that field.
            get => string.Format(System.Globalization.CultureInfo.CurrentUICulture, L("ViewModel.ModifyPortMappingItemWindowViewModel.Title.ModifyPortMappingFormat"), Item.PortName);
        }
        #endregion
        public ModifyPortMappingItemWindowViewModel(PortMappingItem item)
        {
            Item = item;
            // The position is looked up once, here, and the OK command writes to that same
            // position.
            Index = ((MainWindowViewModel)App.WindowManager.MainView.DataContext).NetworkServicesTabVm.PortMappingSettings.PortMappingList.IndexOf(Item);

            IsEnabled = Item.Enable;
            OutPort = Item.OutPort.ToString();
        }
        #region Commands
        [RelayCommand]
        public async Task OKButtonPressedAsync(Button btn = null)
        {
            // Message boxes are parented to the window that holds the pressed button, or to the
            // main window when no button is passed.
            Window w = (Window)((object)btn?.GetVisualRoot() ?? App.WindowManager.MainView);
            // Blocks repeated presses while the command runs; the finally block turns the button
            // back on whether the command succeeds, fails or closes the dialog.
            IsApplyButtonEnabled = false;

            try
            {
                // IsValidUserInput returns true or throws UserInputException, so bad input ends up
                // in the first catch block.
                if (IsValidUserInput())
                {
                    // The entry is written back first, so an item no longer in the list throws
                    // before it is changed; it is the same instance, so the list sees the changes.
                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).NetworkServicesTabVm.PortMappingSettings.PortMappingList[Index] = Item;
                    Item.Enable = IsEnabled;
                    Item.OutPort = OutPortInt;

                    // The dialog closes only after the entry has been updated.
                    OnRequestClose?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (BeldaVo.UserInputException ex)
            {
                log.Error(ex.Message);
                await Views.MessageBox.Show(w, ex.Message, L("Common.MessageBoxTitle.UserInputError"), Views.MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await Views.MessageBox.Show(w, ex.Message, L("Common.MessageBoxTitle.GeneralError"), Views.MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                IsApplyButtonEnabled = true;
            }
        }

        [RelayCommand]
        public void CancelButtonPressed(Button btn = null)
        {
            // Edits live only in IsEnabled and OutPort until OK is pressed, so closing here leaves
            // Item unchanged.
            OnRequestClose?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        #region Methodes

        private bool IsValidUserInput()
        {
            // For example, "8080" parses to 8080 and returns true, while "80a" fails and reaches
            // the throw.
            if (int.TryParse(OutPort, out int outPort))
            {
                OutPortInt = outPort;
                return true;
            }

            throw new BeldaVo.UserInputException(L("ViewModel.ModifyPortMappingItemWindowViewModel.Validation.InvalidPortValue"));
        }

        #endregion
    }
}
