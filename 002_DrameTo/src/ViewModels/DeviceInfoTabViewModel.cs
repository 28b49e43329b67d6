/*
 * Backs the device information tab. FetchGeneralSettings pulls the camera's general settings,
 * derives the camera type from the firmware version string, and rebuilds GeneralSettingsCollection
 * as six localized label and value rows for display. SetDeviceName takes the name to send from
 * GeneralCamSettings.DeviceName, checks its length, sends it, and fetches again to refresh the
 * rows. It disables its button during the request and re-enables it three seconds after a
 * successful send, or at once otherwise. A culture change rebuilds the rows so their labels follow
 * the new language.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Models;
using DrameTo.Views;
using BeldaVo;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Threading.Tasks;
using NLog;
using DrameTo.Localization;
using System.ComponentModel;

namespace DrameTo.ViewModels
{
    // Define the Device Information tab view model
    public partial class DeviceInfoTabViewModel : ViewModelBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();

        [ObservableProperty]
        private GeneralSettings generalCamSettings;

        [ObservableProperty]
        private ObservableCollection<GeneralConfigurationItem> generalSettingsCollection;

        [ObservableProperty]
        private CameraServices modelServices;

        [ObservableProperty]
        private bool setDeviceNameButtonEnabled = true;

        [ObservableProperty]
        private bool deviceNamePermitted;

        public DeviceInfoTabViewModel()
        {
            ModelServices = App.ModelServices;
            GeneralCamSettings = new GeneralSettings();
            GeneralSettingsCollection = new ObservableCollection<GeneralConfigurationItem>();
            // An ordinary subscription: the singleton holds a reference to this view model for as
            // long as it stands.
            LocalizationManager.Instance.PropertyChanged += LocalizationManagerOnPropertyChanged;
        }

        public string ApplyDeviceNameButtonTooltip => L("ViewModel.DeviceInfoTabViewModel.Tooltip.ApplyDeviceName");

        public async Task<bool> FetchGeneralSettings()
        {
            log.Info("Fetching general settings from camera...");
            bool success = false;
            try
            {
                GeneralCamSettings = await App.ModelServices.GetGeneralSettings();

                // Determine the camera type using the software version
                string version = GeneralCamSettings.SoftWareInfo.Split('.')[2];
                Models.DalsanixType videoType = new Models.DalsanixType(version);
                App.ModelServices.CameraType = videoType;

                // Set only when both the fetch and the type derivation completed.
                success = true;
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            // Clear and repopulate the observable collection for the items control
            UpdateGeneralSettingsCollection();
            // Returns false on any exception. The rows have still been rebuilt from whatever
            // GeneralCamSettings holds, which is either the last fetched object or the initial
            // empty one.
            return success;
        }
        
        [RelayCommand]
        public async Task SetDeviceName(Button btn)
        {
            var parent = ResolveParentWindow(btn);
            string newDeviceName = GeneralCamSettings.DeviceName;
            // A name of 32 characters passes; 33 shows the error and returns before the button is
            // disabled or anything is sent.
            int maxNameLength = 32;
            string message = string.Empty;
            bool success = false;

            if (newDeviceName.Length > maxNameLength)
            {
                message = $"Device name too long. Please enter a name with less than {maxNameLength} characters.";
                log.Error(message);
                await MessageBox.Show(parent, message, L("Common.MessageBoxTitle.UserInputError"), MessageBox.MessageBoxButtons.Ok);
                return;
            }

            try
            {
                // Disabling the button keeps a second request from starting while this one is in
                // flight.
                SetDeviceNameButtonEnabled = false;

                // Apply the new device name to the API response model
                GeneralCamSettings.DeviceName = newDeviceName;

                // Attempt to set the new configuration value
                success = await App.ModelServices.SetDeviceName(GeneralCamSettings);

                // Update the UI
                if (await FetchGeneralSettings() && success)
                {
                    // Reached only when both the set and the re-fetch succeeded. The formatted
                    // string is only logged; the status text receives the key and the name
                    // separately.
                    message = string.Format(CultureInfo.CurrentUICulture, L("ViewModel.DeviceInfoTabViewModel.Status.DeviceNameSetFormat"), GeneralCamSettings.DeviceName);
                    UpdateActionStatusText("ViewModel.DeviceInfoTabViewModel.Status.DeviceNameSetFormat", GeneralCamSettings.DeviceName);
                    log.Info(message);
                }
                else
                {
                    // Covers a set that returned false or a re-fetch that failed. If the set
                    // succeeded but the fetch failed, the finally timer still sets the button to
                    // true again three seconds later.
                    SetDeviceNameButtonEnabled = true;
                }
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error("Failed to set device name: " + ex.Message);
                await MessageBox.Show(parent, ex.Message, "Set Device Name Error", MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                log.Error("Failed to set device name: " + ex.Message);
                await MessageBox.Show(parent, ex.Message, "Set Device Name Error", MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                // On success the button is re-enabled after a delay; on an exception it is
                // re-enabled at once.
                if (success)
                {
                    // Use a dispatcher timer to re-enable the button after a delay
                    DispatcherTimer.RunOnce(() =>
                    {
                        // Runs once on the UI dispatcher three seconds after a successful set,
                        // which throttles repeated name changes.
                        SetDeviceNameButtonEnabled = true;
                    }, TimeSpan.FromSeconds(3));
                }
                else
                {
                    SetDeviceNameButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Labels are resolved through L at build time, so a culture change needs this rebuild. The
        /// rows always appear in this fixed order of six.
        /// </summary>
        private void UpdateGeneralSettingsCollection()
        {
            GeneralSettingsCollection.Clear();
            GeneralSettingsCollection.Add(new GeneralConfigurationItem(L("ViewModel.DeviceInfoTabViewModel.Label.CameraModel"), GeneralCamSettings.ProductModel));
            GeneralSettingsCollection.Add(new GeneralConfigurationItem(L("ViewModel.DeviceInfoTabViewModel.Label.Manufacturer"), GeneralCamSettings.ManufacturerName));
            GeneralSettingsCollection.Add(new GeneralConfigurationItem(L("ViewModel.DeviceInfoTabViewModel.Label.MacAddress"), GeneralCamSettings.MacAddr));
            GeneralSettingsCollection.Add(new GeneralConfigurationItem(L("ViewModel.DeviceInfoTabViewModel.Label.DeviceId"), GeneralCamSettings.DeviceId));
            GeneralSettingsCollection.Add(new GeneralConfigurationItem(L("ViewModel.DeviceInfoTabViewModel.Label.HardwareVersion"), GeneralCamSettings.HardWareInfo));
            GeneralSettingsCollection.Add(new GeneralConfigurationItem(L("ViewModel.DeviceInfoTabViewModel.Label.FirmwareVersion"), GeneralCamSettings.SoftWareInfo));
        }

        private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // React to culture changes
            if (e.PropertyName == nameof(LocalizationManager.CurrentCulture))
            {
                // Rebuilding re-resolves the labels in the new culture and reuses the values
                // already held in GeneralCamSettings, without contacting the camera.
                UpdateGeneralSettingsCollection();
            }
        }
    }
}
