/*
 * Wraps a camera model (IBeldaVo) in a singleton observable service that the UI binds to, running
 * most SDK calls on the thread pool and turning a zero return code into true. Every fetch goes
 * through ExecuteWithRetryAsync, which retries a fixed set of communication exceptions after short
 * delays. IsCameraConnected drives the bound button and status text, and changes to it or to
 * CameraType push values into the main window view model. The action status line keeps its
 * localization key and arguments, so it can be rebuilt when the culture changes. ReconnectCamera
 * and AutoLogin connect through the UI dispatcher, updating Login and IsCameraConnected there.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using BraneTia;
using NLog;
using BeldaVo;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using DrameTo.Localization;
using DrameTo.Services;
using System.Diagnostics;
using Avalonia.Media;
using DrameTo.Helpers;
using DrameTo.ViewModels;

namespace DrameTo.Models
{
	public partial class CameraServices : ObservableObject
	{
		/// <summary>
		/// Durations passed unchanged as alarmDuration to HttpServices.ConfigureAlarmSettings by
		/// the matching ConfigureAlarm* wrappers.
		/// </summary>
		public const int AlarmDurationSelfClean = 300;
		public const int AlarmDurationLEDToggle = 900;
		public const int AlarmDurationLEDOnOff = 1700;
		public const int AlarmDurationHardwareReset = 3300;
		/// <summary>
		/// Used by ExecuteWithRetryAsync. A failure on attempt 1 waits 250 ms and a failure on
		/// attempt 2 waits 500 ms. An exception on the third attempt reaches the caller.
		/// </summary>
		private const int DefaultRetryAttempts = 3;
		private static readonly int[] DefaultRetryDelaysMs = { 250, 500 };

		/// <summary>
		/// Backing field for Instance, created on first access.
		/// </summary>
		private static CameraServices instance;
		private string actionStatusKey;
		/// <summary>
		/// The key and arguments are kept so that LocalizationManagerOnPropertyChanged can rebuild
		/// ActionStatusText in a new culture.
		/// </summary>
		private object[] actionStatusArgs = Array.Empty<object>();
		/// <summary>
		/// Incremented on every set and clear, so an observer can tell a repeated status with the
		/// same key from an unchanged one.
		/// </summary>
		private int actionStatusVersion;
		/// <summary>
		/// Budget for ReconnectCamera in milliseconds. It is measured from the start of the call,
		/// so the initial delay counts against it.
		/// </summary>
		private int timeoutErrorMs = 70000;
		/// <summary>
		/// Plain flag with no change notification. Bindings do not see updates to it.
		/// </summary>
		private bool deviceSettingsQueryInProgress;

		[ObservableProperty] private IBeldaVo model;
		[ObservableProperty] private LoginSettings login = new("192.168.0.120", "admin", string.Empty, "30001");
		/// <summary>
		/// A change raises notifications for the four derived properties listed here and runs
		/// OnIsCameraConnectedChanged.
		/// </summary>
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(ConnectButtonText))]
		[NotifyPropertyChangedFor(nameof(LoginButtonText))]
		[NotifyPropertyChangedFor(nameof(StatusLabelText))]
		[NotifyPropertyChangedFor(nameof(StatusLabelForeground))]
		private bool isCameraConnected;
		[ObservableProperty] private string actionStatusText = string.Empty;
		/// <summary>
		/// Reset to this key on every culture change, which overwrites any other import status
		/// text.
		/// </summary>
		[ObservableProperty] private string importStatusText = LocalizationManager.Instance["Model.CameraServices.STATUS_NOT_STARTED"];
		[ObservableProperty] private bool importInProgress;
		[ObservableProperty] private bool restartingCamera;
		[ObservableProperty] private bool reloginCamera;
		/// <summary>
		/// Setting a different type runs OnCameraTypeChanged, which updates the Hisilicon flags on
		/// the tab view models.
		/// </summary>
		[ObservableProperty] private DalsanixType cameraType = new DalsanixType(Constants.SUNELLHISICODE);

		private readonly Logger log = LogManager.GetCurrentClassLogger();

		public static CameraServices Instance => instance ?? (instance = new CameraServices());
		
		/// <summary>
		/// Each instance creates its own BeldaVoModel and subscribes to culture changes. Instance
		/// only returns the first shared one.
		/// </summary>
		public CameraServices()
		{
			Model = new BeldaVoModel();
			LocalizationManager.Instance.PropertyChanged += LocalizationManagerOnPropertyChanged;
		}

		//camera settings
		public int TIMEOUTERRORMS
		{
			get => timeoutErrorMs;
			set => timeoutErrorMs = value;
		}

		public bool DeviceSettingsQueryInProgress
		{
			get => deviceSettingsQueryInProgress;
			set => deviceSettingsQueryInProgress = value;
		}

		public string ConnectButtonText => IsCameraConnected ? L("Model.CameraServices.DISCONNECT") : L("Model.CameraServices.CONNECT");
		public string LoginButtonText => IsCameraConnected ? L("Model.CameraServices.LOGOUT") : L("Model.CameraServices.LOGIN");
		public string StatusLabelText => IsCameraConnected ? L("Model.CameraServices.STATUS_CONNECTED") : L("Model.CameraServices.STATUS_NOT_CONNECTED");
		/// <summary>
		/// Uses the application resource when one is found, otherwise green.
		/// </summary>
		public IBrush CameraConnectedForegroundBrush => Application.Current?.FindResource("SuccessStatusForegroundBrush") as IBrush ?? Brushes.Green;
		public IBrush StatusLabelForeground => IsCameraConnected ? CameraConnectedForegroundBrush : Brushes.Red;
		public string ActionStatusKey => actionStatusKey;
		public int ActionStatusVersion => actionStatusVersion;

		/// <summary>
		/// A null, empty or whitespace key clears the status instead. For example,
		/// SetActionStatus("K", 3) stores "K" and [3], increments the version and shows the
		/// template for "K" formatted with 3.
		/// </summary>
		public void SetActionStatus(string key, params object[] args)
		{
			if (string.IsNullOrWhiteSpace(key))
			{
				ClearActionStatus();
				return;
			}

			actionStatusKey = key;
			// An explicit null array is stored as empty, so later reformatting returns the bare
			// template.
			actionStatusArgs = args ?? Array.Empty<object>();
			actionStatusVersion++;
			ActionStatusText = FormatActionStatus(key, actionStatusArgs);
		}

		public void ClearActionStatus()
		{
			actionStatusKey = null;
			actionStatusArgs = Array.Empty<object>();
			actionStatusVersion++;
			ActionStatusText = string.Empty;
		}

		//camera commands
		public Task<bool> Connect(ushort cport)
		{
			// Login's IP and credentials are read when the pool task runs, not when Connect is
			// called. The port comes from the caller.
			return Task.Run(() => Model.Connect(Login.Ip, cport, Login.Uname, Login.Pswd));
		}

		/// <summary>
		/// Runs three HTTP steps in order: space check, multipart upload, completion. The first
		/// false stops the chain and is returned.
		/// </summary>
		public async Task<bool> UploadFirmwareCgi(string fwPath, int httpPort = 80)
		{
			if (!await HttpServices.IsCameraSpaceSufficient(Login.Ip, Login.Uname, Login.Pswd, httpPort))
				return false;

			if (!await HttpServices.UploadFwMultipart(Login.Ip, Login.Uname, Login.Pswd, fwPath, httpPort))
				return false;

			return await HttpServices.UpdateComplete(Login.Ip, Login.Uname, Login.Pswd, httpPort);
		}

		public Task<bool> UploadFirmwareSdk(string fwPath)
		{
			return Task.Run(() => Model.UpdateFirmware(fwPath) == 0);
		}

		/// <summary>
		/// ns supplies the IP from its first Data entry and ps supplies the control port; both are
		/// written into Login before the loop. It returns false only on timeout. A user abort also
		/// returns true.
		/// </summary>
		public async Task<bool> ReconnectCamera(NetworkSettings ns = null, PortSettings ps = null, int initDelayMs = 10000)
		{
			log.Info($"Initiating automatic reconnection process. Repeatedly attempting to connect until successful (for maximum of {TIMEOUTERRORMS/1000}s).");

			bool timeoutReached = false;
			var sw = new Stopwatch();
			sw.Start();
			
			string ip = string.Empty;
            string cport = string.Empty;
            if (ns != null)
			{
				ip = ns.Data[0].Ip;
				Login.Ip = ip;
			}
			else
			{
				ip = Login.Ip;
			}

			if (ps != null)
			{
				cport = ps.Control.ToString();
				Login.Cport = cport;
			}
			else
			{
				cport = Login.Cport;
			}

			await Task.Run(async () =>
			{
				log.Debug($"Initializing auto-login process ({initDelayMs/1000}s)...");
				// Blocks a pool thread. The default 10 s comes out of the 70 s budget, because the
				// stopwatch is already running.
				Thread.Sleep(initDelayMs);

				bool loginSuccess = false;
				int attempt = 0;
				while (!loginSuccess)
				{
					int pingCount = 0;
					// The abort flag is read on the UI thread once per outer pass. An abort
					// requested during pinging is only seen after the next connect attempt fails.
					bool abortRequested = await Dispatcher.UIThread.InvokeAsync(() =>
					{
						var smvm = App.WindowManager.SettingsManagementWindow?.DataContext as SettingsManagementWindowViewModel;
						return smvm != null && smvm.UserRequestedAbort;
					});

					// Requires five consecutive successful pings. Any failure resets the count, so
					// ok, ok, fail starts over at zero.
					do
					{
						// The timeout is checked only here, so the 5 s pause and the connect call
						// can run past it.
						if (sw.ElapsedMilliseconds >= TIMEOUTERRORMS)
						{
							timeoutReached = true;
							log.Info($"Auto-login took too long, timeout of {TIMEOUTERRORMS/1000}s reached.");
							break;
						}

						if (abortRequested)
							break;

						if (pingCount == 0)
							log.Debug($"Pinging host {ip}...");
						if (await HttpServices.PingHost(ip))
							pingCount++;
						else
						{
							log.Debug($"Failed on ping #{pingCount + 1}");
							pingCount = 0;
						}

						if (pingCount == 5)
							log.Debug("Ping sequence success - 5 consecutive pings");
					} while (pingCount < 5);

					if (timeoutReached || abortRequested)
						break;

					log.Debug("Preparing to connect...");
					Thread.Sleep(5000);
					// Runs on the UI thread so Login and IsCameraConnected change there. If Cport
					// does not parse, TryParse leaves the port at 0.
					loginSuccess = await Dispatcher.UIThread.InvokeAsync(async () =>
					{
						Login.Ip = ip;
						Login.Cport = cport;
						ushort.TryParse(Login.Cport, out ushort cp);
						log.Debug($"Attemping to connect on IP:{Login.Ip} and Port:{cp}...");
						IsCameraConnected = await Connect(cp);
						return IsCameraConnected;
					});

					if (!loginSuccess)
						log.Debug($"Auto-login attempt failed on attempt {attempt + 1} (IP:{Login.Ip}, Port:{cport}). Retrying...");
					else
						break;

					attempt++;
				}
			});

			sw.Stop();
			return !timeoutReached;
		}

		/// <summary>
		/// Retries without limit or delay until a connect succeeds. It therefore returns true only
		/// after a connection, or never.
		/// </summary>
		public async Task<bool> AutoLogin()
		{
			await Task.Run(async () =>
			{
				Thread.Sleep(3000);
				bool success = false;
				do
				{
					success = await Dispatcher.UIThread.InvokeAsync(async () =>
					{
						ushort.TryParse(Login.Cport, out ushort cp);
						IsCameraConnected = await Connect(cp);
						return IsCameraConnected;
					});
				} while (!success);
			});
			return true;
		}

		public Task<bool> RestartCamera()
		{
			return Task.Run(() => Model.Reboot(1) == 0);
		}

		public Task<bool> FactoryResetCamera(bool reserveIp)
		{
			// reserveIp true is passed as 1 and false as 0 in the second argument of
			// ResetToFactory.
			int type = reserveIp ? 1 : 0;
			return Task.Run(() => Model.ResetToFactory(1, type) == 0);
		}

		/*General Settings tab Methods */
		public Task<bool> SetDeviceName(GeneralSettings settings)
		{
			return Task.Run(() => Model.SetDeviceName(settings) == 0);
		}

		public Task<bool> ChangePassword(string currPswd, string newPswd)
		{
			return Task.Run(() => Model.ChangePassword(currPswd, newPswd) == 0);
		}

		public Task<bool> DisconnectCam()
		{
			return Task.Run(() => !Model.Disconnect());
		}

		public Task<bool> IsConnected()
		{
			return Task.Run(() => Model.IsConnected());
		}

		public Task<DeviceTimeSettings> GetDeviceTime()
		{
			// While disconnected, or while the main view is importing settings, it returns an
			// already-completed task with null instead of querying the camera.
			DeviceTimeSettings ret = null;

			if (!IsCameraConnected ||
			    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).IsImportingSettings)
			{
				return Task.FromResult(ret);
			}
			
			return Task.Run(() => Model.GetDeviceTime());
		}

		public Task<bool> SetDeviceTime(DeviceTimeSettings dt)
		{
			return Task.Run(() => Model.SetDeviceTime(dt) == 0);
		}

		public Task<GeneralSettings> GetGeneralSettings()
		{
			// Like the other fetches, it rethrows non-retryable exceptions straight away and
			// retryable ones after the third attempt.
			return ExecuteWithRetryAsync(() => Model.GetGeneralSettings(), "Fetch general settings");
		}

		public Task<VideoCapabilities> GetVideoCapabilities()
		{
			return ExecuteWithRetryAsync(() => Model.GetVideoCapabilities(1), "Fetch video capabilities");
		}

		/*Video Settings tab Methods */
		public Task<bool> ApplyStreamSettings(StreamSettings ss)
		{
			return Task.Run(() => Model.ApplyStreamSettings(ss) == 0);
		}

		public Task<StreamSettings> FetchSelectedStreamSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetStreamSettings(1), "Fetch stream settings");
		}

		public Task<SensorSettings> FetchSensorSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetSensorSettings(1), "Fetch sensor settings");
		}

		public Task<bool> ApplySensorSettings(SensorSettings ss)
		{
			return Task.Run(() => Model.ApplySensorSettings(ss) == 0);
		}

		public async Task<bool> ConfigureAlarmSelfClean()
		{
			return await ConfigureAlarmDuration(AlarmDurationSelfClean);
		}

		public async Task<bool> ConfigureAlarmLEDToggle()
		{
			return await ConfigureAlarmDuration(AlarmDurationLEDToggle);
		}

		public async Task<bool> ConfigureAlarmLEDOnOff()
		{
			return await ConfigureAlarmDuration(AlarmDurationLEDOnOff);
		}

		public async Task<bool> ConfigureAlarmHardwareReset()
		{
			return await ConfigureAlarmDuration(AlarmDurationHardwareReset);
		}

		/// <summary>
		/// Fetches port settings first (with retries) to get the camera's HTTP port, then sends the
		/// duration over HTTP with the current Login credentials.
		/// </summary>
		public async Task<bool> ConfigureAlarmDuration(int alarmDuration)
		{
			PortSettings portSettings = await FetchPortSettings();

			return await HttpServices.ConfigureAlarmSettings(Login.Ip, Login.Uname, Login.Pswd, portSettings.Http, alarmDuration);
		}

		public async Task<bool> IssueSingleTrigger()
		{
			PortSettings portSettings = await FetchPortSettings();

			return await HttpServices.IssueManualTriggerAsync(Login.Ip, Login.Uname, Login.Pswd, portSettings.Http, 1, 1);
		}

		public Task<PortSettings> FetchPortSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetPortSettings(), "Fetch port settings");
		}

		public Task<bool> ApplyPortSettings(PortSettings ps)
		{
			return Task.Run(() => Model.ApplyPortSettings(ps) == 0);
		}

		public Task<NetworkSettings> FetchNetworkSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetNetworkSettings(1), "Fetch network settings");
		}

		public Task<bool> ApplyNetworkSettings(NetworkSettings ns)
		{
			return Task.Run(() => Model.ApplyNetworkSettings(ns) == 0);
		}

		public Task<TimeZoneSettings> FetchTimeZoneSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetTimeZoneSettings(), "Fetch time zone settings");
		}

		public Task<bool> ApplyTimeZoneSettings(TimeZoneSettings settings)
		{
			return Task.Run(() => Model.ApplyTimeZoneSettings(settings) == 0);
		}

		public Task<NtpServerSettings> FetchNtpSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetNtpServerSettings(), "Fetch NTP settings");
		}

		public Task<bool> ApplyNtpSettings(NtpServerSettings settings)
		{
			return Task.Run(() => Model.ApplyNtpServerSettings(settings) == 0);
		}

		/*User Management tab Methods */
		public Task<UserPrivilegeSettings> FetchUserPrivilegeSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetUserPrivilegeSettings(), "Fetch user privilege settings");
		}
		
		/// <summary>
		/// Checks run in order and the first failure wins. On failure it throws UserInputException
		/// with localized text instead of returning false, so callers only ever see true. A null
		/// currentPassword skips the last two checks.
		/// </summary>
		public bool IsPasswordEntryValid(string newPassword, string confirmNewPassword, string currentPassword)
		{
			bool ret = true;
			string errorString = string.Empty;

			string[] invalidChars = new[] { "<", ">", "%", "&", "|", "\"", ";", "'", "\\" };
			const int MinLength = 5;
			const int MaxLength = 20;

			//Validate
			if (confirmNewPassword != newPassword)
			{
				ret = false;
				errorString = L("Validation.NewPasswordsDoNotMatch");
			}
			else if (newPassword.Length < MinLength)
			{
				ret = false;
				// The limit is passed as format argument 1, with an empty string as argument 0.
				errorString = string.Format(System.Globalization.CultureInfo.CurrentUICulture, L("Validation.PasswordMinLength"), string.Empty, MinLength);
			}
			else if (invalidChars.Any(newPassword.Contains))
			{
				ret = false;
				errorString = string.Format(System.Globalization.CultureInfo.CurrentUICulture, L("Validation.PasswordInvalidChars"), string.Join(' ', invalidChars));
			}
			else if (newPassword.Length > MaxLength)
			{
				ret = false;
				errorString = string.Format(System.Globalization.CultureInfo.CurrentUICulture, L("Validation.PasswordMaxLength"), string.Empty, MaxLength);
			}
			else if (currentPassword != null && newPassword == currentPassword)
			{
				ret = false;
				errorString = L("Validation.NewPasswordMustDiffer");
			}
			else if (currentPassword != null && currentPassword.Length == 0)
			{
				ret = false;
				errorString = L("Validation.CurrentPasswordRequired");
			}
			
			if (!ret)
				throw new UserInputException(errorString);

			return ret;
		}

		/* Other settings tab methods */
		public Task<bool> ApplyOSDSettings(OSDSettings settings)
		{
			return Task.Run(() => Model.ApplyOSDSettings(settings) == 0);
		}

		public Task<OSDSettings> FetchOSDSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetOSDSettings(), "Fetch OSD settings");
		}

		public Task<bool> ApplyCVBSSettings(CVBSSettings settings)
		{
			return Task.Run(() => Model.ApplyCvbsSettings(settings) == 0);
		}

		public Task<CVBSSettings> FetchCVBSSettings()
		{
			return ExecuteWithRetryAsync(() => Model.GetCVBSSettings(), "Fetch CVBS settings");
		}

		/// <summary>
		/// Only these types are retried. Any other exception reaches the caller on the first
		/// attempt.
		/// </summary>
		private static bool IsRetryableException(Exception ex)
		{
			return ex is FailedToCommunicateException
				or StreamSettingsFetchException
				or DalsanixException
				or TimeoutException;
		}

		private static string L(string key)
		{
			return LocalizationManager.Instance[key];
		}

		/// <summary>
		/// Worked trace: attempt 1 throws TimeoutException and waits 250 ms; attempt 2 throws and
		/// waits 500 ms; attempt 3 throws, the filter rejects it, and it propagates. If a delay
		/// index runs past the table, the last delay is reused.
		/// </summary>
		private async Task<T> ExecuteWithRetryAsync<T>(Func<T> action, string operationName)
		{
			int maxAttempts = DefaultRetryAttempts;
			for (int attempt = 1; attempt <= maxAttempts; attempt++)
			{
				try
				{
					return await Task.Run(action);
				}
				catch (Exception ex) when (IsRetryableException(ex) && attempt < maxAttempts)
				{
					int delayMs = attempt - 1 < DefaultRetryDelaysMs.Length
						? DefaultRetryDelaysMs[attempt - 1]
						: DefaultRetryDelaysMs[^1];

					log.Warn(ex, $"{operationName} failed on attempt {attempt}. Retrying in {delayMs}ms.");
					await Task.Delay(delayMs);
				}
			}

			return await Task.Run(action);
		}

		/// <summary>
		/// Formats with the LocalizationManager culture. With no arguments, or a template whose
		/// placeholders do not fit them, the raw template is returned instead of throwing.
		/// </summary>
		private string FormatActionStatus(string key, object[] args)
		{
			var template = L(key);
			if (args == null || args.Length == 0)
				return template;

			try
			{
				return string.Format(LocalizationManager.Instance.CurrentCulture, template, args);
			}
			catch (FormatException)
			{
				return template;
			}
		}

		/// <summary>
		/// Both tab view models get the same flag. The update is skipped while the main view or its
		/// data context is null.
		/// </summary>
		private void UpdateAppWideSettings(DalsanixType type)
		{
			var mvm = (MainWindowViewModel)App.WindowManager.MainView?.DataContext;
			if (mvm != null)
			{
				mvm.DeviceSettingsTabVm.IsHisiCamType = type.Id == Constants.DalsanixTypeId.Hisilicon;
				mvm.SensorSettingsTabVm.IsHisiCamType = type.Id == Constants.DalsanixTypeId.Hisilicon;
			}
		}

		/// <summary>
		/// An empty or null property name means all properties changed, so it is treated like a
		/// culture switch.
		/// </summary>
		private void LocalizationManagerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(LocalizationManager.CurrentCulture))
			{
				OnPropertyChanged(nameof(LoginButtonText));
				OnPropertyChanged(nameof(ConnectButtonText));
				OnPropertyChanged(nameof(StatusLabelText));
				ImportStatusText = L("Model.CameraServices.STATUS_NOT_STARTED");
				if (!string.IsNullOrEmpty(actionStatusKey))
				{
					ActionStatusText = FormatActionStatus(actionStatusKey, actionStatusArgs);
				}
			}
		}

		/// <summary>
		/// The live view button follows the connection state only when live view is permitted;
		/// otherwise it is left as it is. This runs on whichever thread sets IsCameraConnected,
		/// which is the UI thread in the reconnect and auto-login loops.
		/// </summary>
		partial void OnIsCameraConnectedChanged(bool value)
		{
			
			var mvm = (MainWindowViewModel)App.WindowManager.MainView.DataContext;
			if (mvm is { LiveViewPermitted: true })
			{
				mvm.LiveViewButtonEnabled = value;
			}
		}

		partial void OnCameraTypeChanged(DalsanixType value)
		{
			UpdateAppWideSettings(value);
		}
	}
}
