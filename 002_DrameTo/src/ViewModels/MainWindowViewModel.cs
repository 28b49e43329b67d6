/*
 * Backs the main window: it polls the camera connection once a second and reacts only when the
 * polled state flips. On a flip to connected, it fetches the current user, turns privilege codes
 * into permission flags, and then loads every settings category through the tab view models. On a
 * flip to disconnected, or on logout, it clears those flags, returns to the first tab and shows
 * the login window. It also keeps the UI language, stored as JSON under the user's application
 * data folder, in step with the combo box. Status messages clear themselves five seconds later
 * unless a newer one has replaced them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Localization;
using DrameTo.Models;
using DrameTo.Views;
using GLib;
using Newtonsoft.Json;
using NLog;
using BeldaVo;
using static BeldaVo.StreamSettings;
using static BeldaVo.UserPrivilegeSettings;

namespace DrameTo.ViewModels;

/// <summary>
/// これはメインウィンドウビューモデルクラスです。
/// This is the main window view model class.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Same object as App.ModelServices; the constructor subscribes to its PropertyChanged so the
    /// login/logout tooltip follows IsCameraConnected.
    /// </summary>
    [ObservableProperty]
    private CameraServices? modelServices;

    /// <summary>
    /// Bound to the language selector; the change hook applies and saves the choice unless
    /// SyncSelectedLanguage is setting it.
    /// </summary>
    [ObservableProperty]
    private LanguageOption? selectedLanguage;

    /// <summary>
    /// Set only while SyncSelectedLanguage assigns SelectedLanguage, so a selection that mirrors
    /// the current culture is not re-applied or written back to disk.
    /// </summary>
    private bool isUpdatingLanguageSelection;

    /// <summary>
    /// NLog logger named after this class.
    /// </summary>
    private Logger log = LogManager.GetCurrentClassLogger();
    
    // User privileges
    [ObservableProperty]
    private ObservableCollection<PrivilegeInfo> userPrivilegeList = [];

    /// <summary>
    /// Permission flags are only raised by ApplyPrivilegeCode or ApplyMinimalPrivileges, and all
    /// are cleared together on logout and on an unexpected disconnect.
    /// </summary>
    [ObservableProperty]
    private bool liveViewPermitted;
    [ObservableProperty]
    private bool sensorSettingsPermitted;
    [ObservableProperty]
    private bool playbackPermitted;
    [ObservableProperty]
    private bool backupPermitted;
    [ObservableProperty]
    private bool recordPolicyPermitted;
    [ObservableProperty]
    private bool diskConfigPermitted;
    [ObservableProperty]
    private bool privilegeManagerPermitted;
    [ObservableProperty]
    private bool settingsConfigPermitted;
    [ObservableProperty]
    private bool sysMaintenancePermitted;

    // Tab component VMs
    public DeviceInfoTabViewModel DevInfoTabVm { get; } = new();
    /// <summary>
    /// Each tab view model is created once and lives as long as this view model;
    /// FetchAllCameraSettings fills them after login.
    /// </summary>
    public StreamSettingsTabViewModel StreamSettingsTabVm { get; } = new();
    public SensorSettingsTabViewModel SensorSettingsTabVm { get; } = new();
    public DeviceSettingsTabViewModel DeviceSettingsTabVm { get; } = new();
    public TriggerSettingsTabViewModel TriggerSettingsTabVm { get; } = new();
    public NetworkServicesTabViewModel NetworkServicesTabVm { get; } = new();
    public UserSettingsTabViewModel UserSettingsTabVm { get; } = new();
    public MaintenanceTabViewModel MaintenanceTabVm { get; } = new();

    /// <summary>
    /// True while IsCameraConnected runs; the timer tick skips polling while it is set.
    /// </summary>
    public bool IsConnecting { get; private set; } = false;

    /// <summary>
    /// Incremented on every connection-state flip and reset to 0 on a flip to connected, so it
    /// reads 1 after a disconnect and 0 after a login.
    /// </summary>
    public int ConnectAttemptCount { get; private set; } = 0;


    /// <summary>
    /// Set from outside through SetImportingSettingsFlag.
    /// </summary>
    [ObservableProperty]
    private bool isImportingSettings;

    /// <summary>
    /// True for the duration of a logout; its change hook recomputes IsMainTabControlEnabled, so
    /// tabs lock at the start and re-evaluate in the finally block.
    /// </summary>
    [ObservableProperty]
    private bool cameraActionRequested;

    /// <summary>
    /// Value comes from HandleTabControlStatus, recomputed on CameraActionRequested changes and
    /// after each connection flip.
    /// </summary>
    [ObservableProperty]
    private bool isMainTabControlEnabled = false;
    
    [ObservableProperty]
    private bool connectedDuringImportSettings = false;

    /// <summary>
    /// Not cached; LocalizationManagerOnPropertyChanged raises its change so the label re-reads the
    /// format string after a culture switch.
    /// </summary>
    public string AppVersionStr => string.Format(L("View.MainWindow.Lbl_VersionFormat"), AppVersion);

    public string LiveViewButtonTooltip => L("ViewModel.MainWindowViewModel.Tooltip.LiveView");

    /// <summary>
    /// Computed from App.ModelServices on each read, so bindings update only when a change
    /// notification is raised for it, on a connection flip or a culture change.
    /// </summary>
    public string LoginLogoutButtonTooltip
    {
        get
        {
            if (!App.ModelServices.IsCameraConnected)
            {
                return L("View.MainWindow.Tip_LoginLogout_Login");
            }
            else
            {
                return L("View.MainWindow.Tip_LoginLogout_Logout");
            }
        }
    }

    /// <summary>
    /// Filled once by InitializeLanguageOptions in the constructor.
    /// </summary>
    public ObservableCollection<LanguageOption> LanguageOptions { get; } = [];

    [ObservableProperty]
    private WindowManager winManager;

    /// <summary>
    /// Re-reads the assembly attributes on every access.
    /// </summary>
    private static string AppVersion => GetAppVersion();

    private static string SettingsDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalveVoCameraApp");

    /// <summary>
    /// The file holds only the language code; SaveSettings overwrites the whole file.
    /// </summary>
    private static string SettingsPath => Path.Combine(SettingsDirectory, "settings.json");

    /// <summary>
    /// Order matters: options must exist before SyncSelectedLanguage searches them, and the saved
    /// language is applied before syncing so the selector shows it. The timer starts last, after
    /// the view model is set up.
    /// </summary>
    public MainWindowViewModel()
    {
        ModelServices = App.ModelServices;
        WinManager = App.WindowManager;

        // Subscribe to model changes after initializing the model ViewModel.
        ModelServices.PropertyChanged += ModelServicesOnPropertyChanged;
        DrameTo.Localization.LocalizationManager.Instance.PropertyChanged += LocalizationManagerOnPropertyChanged;
        // Overwrites the field initializer with the culture in effect before LoadSavedLanguage
        // changes it.
        defaultCulture = DrameTo.Localization.LocalizationManager.Instance.CurrentCulture;
        InitializeLanguageOptions();
        LoadSavedLanguage();
        SyncSelectedLanguage(DrameTo.Localization.LocalizationManager.Instance.CurrentCulture);
        ConfigureConnectionTimer();
    }

    [RelayCommand]
    public void OpenViewModelWindow()
    {
        // Opens the live view window through the window manager.
        App.WindowManager.OpenLiveViewWindow();
    }

    // 連続入力防止用フラグ
    [ObservableProperty]
    private bool liveViewButtonEnabled;

    /// <summary>
    /// Disabled during logout and while settings are fetched; re-enabled by the deferred callback
    /// in FetchAllCameraSettings or directly on failure paths.
    /// </summary>
    [ObservableProperty]
    private bool loginButtonEnabled;

    /// <summary>
    /// Set for the whole logout so the deferred callback in FetchAllCameraSettings does not
    /// re-enable the login button mid-logout.
    /// </summary>
    private bool isLogoutRequested = false;
    /// <summary>
    /// Set after a successful DisconnectCam and consumed on the next disconnected flip, to suppress
    /// the connection-lost message.
    /// </summary>
    private bool isLoggedOutByUser = false;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so the button follows
    /// permission changes but can still be disabled on its own.
    /// </summary>
    partial void OnLiveViewPermittedChanged(bool value)
    {
        LiveViewButtonEnabled = value;
    }

    /// <summary>
    /// Recomputing here ties tab availability to the logout in progress without each caller doing
    /// it.
    /// </summary>
    partial void OnCameraActionRequestedChanged(bool value)
    {
        IsMainTabControlEnabled = HandleTabControlStatus();
    }

    //ログアウトボタン
    [RelayCommand]
    public async Task LogoutButtonPressedAsync()
    {
        // プロセス開始を即座に示すフラグ設定（先に即時UI反映）
        CameraActionRequested = true;
        // 連続入力防止のため，誤操作チェック以外はここでボタンを無効化
        LiveViewButtonEnabled = false;
        isLogoutRequested = true; // LoginButtonEnabled を切り替えないフラグを立てる
        LoginButtonEnabled = false;

        // The same button logs out when connected and opens the login window when not; the tab
        // switch and flag reset below run in both cases.
        try
        {
            // カメラ接続中ならログアウト，切断中ならログインウィンドウを開く
            if (App.ModelServices.IsCameraConnected)
            {
                // spinner（CameraActionRequested）はログアウト処理中は常に表示
                App.WindowManager.CloseLiveView();
                // OSD プレビューを停止
                DeviceSettingsTabVm.StopOSDPreview();

                // ログアウト実行（ここで例外が出れば UpdateActionStatusText は行われない）
                await App.ModelServices.DisconnectCam().ConfigureAwait(true);
                // 次回の接続確認で「接続切断」と報告しないためのフラグ
                isLoggedOutByUser = true;

                // ログアウト成功
                UpdateActionStatusText("ViewModel.MainWindowViewModel.Status.LoggedOut");
            }
            else
            {
                // カメラ未接続: ログインウィンドウを開く
                App.WindowManager.OpenLoginWindow();
            }

            // ログアウト時は常にMainWindowViewModelのタブ制御へ（LiveViewPermitted等の状態が再ログイン前に残るとボタンが無効のままになる不具合を防ぐ）
            if (App.WindowManager.MainView != null)
            {
                // Tab 0 is selected before permissions are cleared, so no tab whose permission is
                // about to drop stays selected.
                await App.WindowManager.MainView.SwitchTabs(0).ConfigureAwait(true);
            }

            // 特権/キャッシュ状態もここで確実にリセット（MainView が null でも実施）
            LiveViewPermitted = false;
            SensorSettingsPermitted = false;
            PlaybackPermitted = false;
            BackupPermitted = false;
            RecordPolicyPermitted = false;
            DiskConfigPermitted = false;
            PrivilegeManagerPermitted = false;
            SettingsConfigPermitted = false;
            SysMaintenancePermitted = false;
            // ログ書き出しボタン等の即時無効化
            MaintenanceTabVm.IsLogExportEnabled = false;
        }
        catch (DalsanixException ex)
        {
            // ログアウト失敗 → 状態を更新せず，エラーを表示してボタンを戻す
            await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError")).ConfigureAwait(true);
            // On a failed disconnect, permissions are left as they were, so the live view button
            // goes back to matching LiveViewPermitted and login is usable again.
            LiveViewButtonEnabled = LiveViewPermitted;
            LoginButtonEnabled = true;
        }
        catch (Exception ex)
        {
            // その他のログアウト関連例外 → 同上
            await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GenericError")).ConfigureAwait(true);
            LiveViewButtonEnabled = LiveViewPermitted;
            LoginButtonEnabled = true;
        }
        finally
        {
            // isLogoutRequestedはここでリセット
            isLogoutRequested = false;
            // プロセス終了時は必ずフラグを下げて spinner 非表示に戻す
            CameraActionRequested = false;
            
        }
    }

    /// <summary>
    /// Public entry point for other code to recompute tab availability.
    /// </summary>
    public void UpdateTabControlEnable()
    {
        IsMainTabControlEnabled = HandleTabControlStatus();
    }

    /// <summary>
    /// If the settings management window is open with its view model, tabs are enabled exactly when
    /// that view model's UserRequestedAbort is true. Otherwise they need a connection and no action
    /// in progress; for example, connected with CameraActionRequested false gives true, and during
    /// a logout gives false.
    /// </summary>
    private bool HandleTabControlStatus()
    {
        SettingsManagementWindowViewModel? winVm = App.WindowManager.SettingsManagementWindow?.DataContext as SettingsManagementWindowViewModel;
        if (winVm != null)
        {
            // While the settings management window is open, tab controls follow its abort request state
            return winVm.UserRequestedAbort;
        }
        // Availability of tab control depends on connection status
        return App.ModelServices.IsCameraConnected && !CameraActionRequested;
    }

    /// <summary>
    /// Only connection changes affect the tooltip; other model properties are ignored.
    /// </summary>
    private void ModelServicesOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CameraServices.IsCameraConnected))
        {
            OnPropertyChanged(nameof(LoginLogoutButtonTooltip));
        }
    }

    /// <summary>
    /// An empty or null property name means all properties changed, so it is treated like a culture
    /// change: localized strings refresh and the selector is re-synced.
    /// </summary>
    private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(LocalizationManager.CurrentCulture))
        {
            OnPropertyChanged(nameof(LoginLogoutButtonTooltip));
            OnPropertyChanged(nameof(AppVersionStr));
            SyncSelectedLanguage(DrameTo.Localization.LocalizationManager.Instance.CurrentCulture);
        }
    }

    /// <summary>
    /// Null selections and programmatic syncs are ignored; only a user choice is applied and
    /// persisted.
    /// </summary>
    partial void OnSelectedLanguageChanged(LanguageOption? value)
    {
        if (isUpdatingLanguageSelection || value == null)
        {
            return;
        }

        ApplyLanguage(value.Code, persist: true);
    }

    /// <summary>
    /// Codes must match CultureInfo.Name (case-insensitively) for SyncSelectedLanguage to find
    /// them.
    /// </summary>
    private void InitializeLanguageOptions()
    {
        LanguageOptions.Clear();
        LanguageOptions.Add(new LanguageOption("en-US", "English (US)"));
        LanguageOptions.Add(new LanguageOption("ja-JP", "日本語 (日本)"));
    }

    /// <summary>
    /// GetCultureInfo throws CultureNotFoundException for an unknown code, in which case neither
    /// the culture nor the settings file changes. The startup path passes persist false so loading
    /// does not rewrite the file.
    /// </summary>
    private void ApplyLanguage(string code, bool persist)
    {
        try
        {
            var culture = System.Globalization.CultureInfo.GetCultureInfo(code);
            DrameTo.Localization.LocalizationManager.Instance.ChangeCulture(culture);

            if (persist)
            {
                var current = new AppSettings { Language = code };
                SaveSettings(current);
            }
        }
        catch (System.Globalization.CultureNotFoundException)
        {
            // Invalid language code
        }
    }

    /// <summary>
    /// A culture with no matching option, such as fr-FR, leaves the current selection untouched.
    /// </summary>
    private void SyncSelectedLanguage(System.Globalization.CultureInfo culture)
    {
        var option = LanguageOptions.FirstOrDefault(x =>
            string.Equals(x.Code, culture.Name, StringComparison.OrdinalIgnoreCase));
        if (option == null)
        {
            return;
        }

        try
        {
            // The finally block guarantees the guard is lowered even if the property setter
            // throws.
            isUpdatingLanguageSelection = true;
            SelectedLanguage = option;
        }
        finally
        {
            isUpdatingLanguageSelection = false;
        }
    }


    /// <summary>
    /// A missing, unreadable or empty setting leaves the current culture as it is.
    /// </summary>
    private void LoadSavedLanguage()
    {
        var settings = LoadSettings();
        if (!string.IsNullOrWhiteSpace(settings?.Language))
        {
            ApplyLanguage(settings!.Language!, persist: false);
        }
    }

    /// <summary>
    /// Without a '+', the informational version is returned whole; without any version at all,
    /// "0.0.0" is shown.
    /// </summary>
    private static string GetAppVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();

        // Prefer SemVer from AssemblyInformationalVersion (e.g. "1.1.12345+abcdef1")
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informationalVersion))
        {
            var plusIndex = informationalVersion.IndexOf('+');
            return plusIndex >= 0 ? informationalVersion[..plusIndex] : informationalVersion;
        }

        // Fallback to AssemblyVersion (e.g. "1.1.12345.0")
        return assembly.GetName().Version?.ToString() ?? "0.0.0";
    }

    /// <summary>
    /// Any read or parse failure yields null, the same as a missing file, so startup never fails on
    /// a bad settings file; JSON text "null" also yields null.
    /// </summary>
    private static AppSettings? LoadSettings()
    {
        try
        {
            if (!File.Exists(SettingsPath))
            {
                return null;
            }

            var json = File.ReadAllText(SettingsPath);
            return JsonConvert.DeserializeObject<AppSettings>(json);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// CreateDirectory does nothing if the folder exists; write failures are swallowed, so the
    /// language still changes for the session without being saved.
    /// </summary>
    private static void SaveSettings(AppSettings settings)
    {
        try
        {
            Directory.CreateDirectory(SettingsDirectory);
            var json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            File.WriteAllText(SettingsPath, json);
        }
        catch
        {
            // Ignore persistence errors
        }
    }

    /// <summary>
    /// Serialized shape of the settings file: one Language property.
    /// </summary>
    private sealed class AppSettings
    {
        public string? Language { get; set; }
    }

    /// <summary>
    /// Immutable pair of a culture code and the name shown in the selector.
    /// </summary>
    public sealed class LanguageOption
    {
        public LanguageOption(string code, string displayName)
        {
            Code = code;
            DisplayName = displayName;
        }

        public string Code { get; }
        public string DisplayName { get; }
    }

    // カメラ接続状態のポーリング処理
    private DispatcherTimer connStatusUpdateTimer = new();
    
    /// <summary>
    /// Replaces the timer from the field initializer; DispatcherTimer ticks on the UI thread, so
    /// the handler can touch bound properties directly.
    /// </summary>
    private void ConfigureConnectionTimer()
    {
        connStatusUpdateTimer = new DispatcherTimer();
        connStatusUpdateTimer.Interval = TimeSpan.FromSeconds(1);
        connStatusUpdateTimer.Tick += DispatcherTimer_Tick;
        connStatusUpdateTimer.Start();
    }

    /// <summary>
    /// async void event handler: every exception is caught here so none escapes the dispatcher, and
    /// a failed check is reported as disconnected.
    /// </summary>
    private async void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        try
        {
            if (!IsConnecting)
            {
                // Writing the model property is what drives the tooltip update through
                // ModelServicesOnPropertyChanged, if the model raises PropertyChanged for it.
                App.ModelServices.IsCameraConnected = await IsCameraConnected().ConfigureAwait(true);
            }
        }
        catch (Exception)
        {
            App.ModelServices.IsCameraConnected = false;
        }
    }

    // MainWindowViewModel が保持しているデフォルトの CultureInfo（アプリ初期化時に使われる）を保存しておく
    private readonly System.Globalization.CultureInfo defaultCulture = System.Globalization.CultureInfo.CurrentUICulture;

    /// <summary>
    /// カメラへ接続ができているかを判定します。
    /// Determines if the camera is connected.
    /// </summary>
    /// <returns><c>true</c> when the camera connection is active; otherwise <c>false</c>.</returns>
    public async Task<bool> IsCameraConnected()
    {
        bool connected = false;
        try
        {
            // The timer is stopped for the whole check and restarted in finally, so checks never
            // overlap and the next tick comes about one interval after this one ends.
            connStatusUpdateTimer.Stop();
            IsConnecting = true;
            connected = await App.ModelServices.IsConnected().ConfigureAwait(true);
            // Only flips matter: false to true runs the login sequence, and true to false runs
            // disconnect handling. For example, the first successful poll after launch sees
            // wasConnected false and connected true.
            if (connected != wasConnected)
            {
                // 接続試行回数のインクリメントを記録
                ConnectAttemptCount++;

                // ログイン成功時 or ログアウト時
                if (connected)
                {
                    // ログイン成功時
                    ConnectAttemptCount = 0;
                    this.log.Info("Login success. Camera connection established.");

                    this.UpdateActionStatusText("ViewModel.MainWindowViewModel.Status.FetchingCameraSettings");
                    this.log.Info("Fetching camera settings...");

                    // On this early return, connected is still true, so finally records
                    // wasConnected as true and the next poll sees no flip, while the tick writes
                    // false for this round. The tooltip and tab refresh at the end of the block is
                    // skipped on this path.
                    if (!await this.UserSettingsTabVm.FetchCurrentUserAsync())
                    {
                        this.log.Warn("Current user fetch failed; limiting to Live View.");
                        await NotifyPrivilegeFetchFailedAsync();
                        ApplyMinimalPrivileges();
                        return false;
                    }

                    // Permissions are assigned before fetching settings because
                    // FetchAllCameraSettings skips categories based on these flags.
                    await this.AssignUserPrivilegesAsync();

                    // A privilege list failure downgrades to minimal privileges but does not
                    // return; the settings fetch still runs, and with SettingsConfigPermitted
                    // false it skips most categories.
                    if (PrivilegeManagerPermitted)
                    {
                        var privilegeFetchSuccess = await this.UserSettingsTabVm.FetchUserPrivilegeListAsync();
                        if (!privilegeFetchSuccess)
                        {
                            this.log.Warn("User privilege settings fetch failed; limiting to Live View.");
                            await NotifyPrivilegeFetchFailedAsync();
                            ApplyMinimalPrivileges();
                        }
                    }
                    else
                    {
                        // Users without privilege management rights get the list cleared so no
                        // earlier user's entries remain.
                        this.UserSettingsTabVm.ClearUserPrivilegeSettings();
                    }

                    // Note: 新規追加した設定カテゴリを、設定情報取得にも漏れなく含める
                    if (!await FetchAllCameraSettings().ConfigureAwait(true))
                    {
                        // Login is re-enabled immediately here, without waiting for the deferred
                        // callback; wasConnected is still recorded as true, so the fetch is not
                        // retried automatically.
                        LoginButtonEnabled = true;
                        UpdateTabControlEnable();
                        return false;
                    }

                    this.UpdateActionStatusText("ViewModel.MainWindowViewModel.Status.LoggedIn");

                    // OSD プレビュー開始（OSD タブ表示中向け、バックグラウンドで動作）
                    // Start OSD preview (for OSD tab visible state, runs in background)
                    this.DeviceSettingsTabVm.StartOSDPreview();

                }
                else
                {
                    // インポート処理後の再ログインか再起動後の再ログインの場合
                    if (App.ModelServices.ImportInProgress || App.ModelServices.RestartingCamera || App.ModelServices.ReloginCamera)
                    {
                        // スキップされるのは以下のいずれかの場合：
                        // 1. 設定インポート処理中
                        // 2. カメラの再起動後の再ログイン中
                        // 上記の場合は、ログイン画面に戻さず既存の状態を保持する
                    }
                    else
                    {
                        // 上記以外のケース（想定外の切断など）→ Login画面に移行する
                        App.WindowManager.CloseLiveView();
                        // 切断時は常にMainWindowViewModelのタブ制御へ（復帰時に前回のViewModelタブが選択されたままになる不具合を防ぐ）
                        if (App.WindowManager.MainView != null)
                        {
                            // Same reset as the logout path: switch to the first tab, then drop
                            // every permission and log export.
                            await App.WindowManager.MainView.SwitchTabs(0).ConfigureAwait(true);
                        }
                        LiveViewPermitted = false;
                        SensorSettingsPermitted = false;
                        PlaybackPermitted = false;
                        BackupPermitted = false;
                        RecordPolicyPermitted = false;
                        DiskConfigPermitted = false;
                        PrivilegeManagerPermitted = false;
                        SettingsConfigPermitted = false;
                        SysMaintenancePermitted = false;
                        MaintenanceTabVm.IsLogExportEnabled = false;

                        // ユーザーのログアウトによる切断は「接続切断」と報告しない
                        if (!isLoggedOutByUser)
                        {
                            this.UpdateActionStatusText("ViewModel.MainWindowViewModel.Status.CameraConnectionLost");
                            this.log.Warn("Camera connection lost.");
                        }

                        // ログインウィンドウを再表示
                        App.WindowManager.OpenLoginWindow();
                    }
                    // Cleared after every disconnected flip, including the import, restart and
                    // relogin cases, so a later real loss is reported. For example, a logout sets
                    // it, the next poll sees true to false, the message is suppressed, and the
                    // flag resets.
                    isLoggedOutByUser = false;
                }
            
                // UI更新はログイン成功 または ログアウト成功時
                OnPropertyChanged(nameof(LoginLogoutButtonTooltip));
                // Tab availability is recomputed after each flip, whichever branch ran.
                UpdateTabControlEnable();
            }
        }
        catch (Exception)
        {
            // 接続確認中の例外は無視する
        }
        finally
        {
            // The finally block runs even on the early returns above, so polling always resumes
            // and wasConnected always reflects this poll. If IsConnected threw, connected stays
            // false.
            IsConnecting = false;
            connStatusUpdateTimer.Start();
            // 次回判定ロジックのため、最新の状態を保存する
            wasConnected = connected;
        }

        return connected;
    }
    /// <summary>
    /// Last polled connection state, compared by IsCameraConnected to detect flips; it starts
    /// false, so the first connected poll counts as a login.
    /// </summary>
    bool wasConnected = false;

    /// <summary>
    /// カメラ単独では取得できないコンポーネントを持っているため，各コンポーネントごとに取得を行います。
    /// Acquire camera settings for each component as it cannot be obtained as a whole.
    /// </summary>
    /// <returns><c>true</c> if success; otherwise <c>false</c></returns>
    public async Task<bool> FetchAllCameraSettings()
    {
        // Stays false unless every category below reports success.
        bool fetchAllSuccess = false;

        // 連続操作を防ぐために，ボタンを一時無効化（再有効化は取得完了後のタイマーで行う）
        LoginButtonEnabled = false;
        // These buttons are disabled now and re-enabled three seconds after the fetch by the
        // callback at the end.
        DevInfoTabVm.SetDeviceNameButtonEnabled = false;
        StreamSettingsTabVm.StreamSettingsButtonsEnabled = false;
        SensorSettingsTabVm.SensorSettingsButtonsEnabled = false;
        DeviceSettingsTabVm.DeviceSettingsButtonsEnabled = false;
        // ここでは他の特権制御系のコンポーネントは無効化しない

        // デバイス情報
        bool fetchGeneralResult = await DevInfoTabVm.FetchGeneralSettings().ConfigureAwait(true);
        // Device name editing follows SettingsConfigPermitted. Each fetch below is written as
        // !Permitted || await, so a category the user may not access is skipped and counts as
        // success. Every category except sensors is gated on SettingsConfigPermitted; sensors use
        // SensorSettingsPermitted.
        DevInfoTabVm.DeviceNamePermitted = SettingsConfigPermitted;

        // CVBS
        bool fetchCvbsResult = !SettingsConfigPermitted ||
                               await DeviceSettingsTabVm.FetchCvbsSettingsAsync().ConfigureAwait(true);

        // ストリーム機能取得
        bool fetchCapabilitiesResult = !SettingsConfigPermitted ||
                                       await StreamSettingsTabVm.FetchStreamCapabilities().ConfigureAwait(true);

        // ストリーム設定情報取得 - default → actual
        bool fetchStreamSettingsResult = !SettingsConfigPermitted ||
                                        (await StreamSettingsTabVm.FetchStreamSettingsAsync().ConfigureAwait(true) &&
                                         StreamSettingsTabVm.UpdateSettings());
        // ストリーム設定情報の再取得
        if (SettingsConfigPermitted && fetchStreamSettingsResult)
        {
            // Runs only after the first read and UpdateSettings both returned true; the second
            // read's result replaces the flag.
            fetchStreamSettingsResult = await StreamSettingsTabVm.FetchStreamSettingsAsync().ConfigureAwait(true);
        }

        // センサー設定情報取得
        bool fetchSensorSettingsResult = !SensorSettingsPermitted ||
                                         await SensorSettingsTabVm.FetchSensorSettingsAsync().ConfigureAwait(true);

        // ネットワーク設定情報取得
        bool fetchNetworkSettingsResult = !SettingsConfigPermitted ||
                                          await DeviceSettingsTabVm.FetchNetworkSettingsAync().ConfigureAwait(true);

        // ポート設定情報取得
        bool fetchPortSettingsResult = !SettingsConfigPermitted ||
                                       await DeviceSettingsTabVm.FetchPortSettingsAync().ConfigureAwait(true);

        // タイムゾーン（CapとActual）取得
        bool fetchTimeZoneCapabilitiesResult = !SettingsConfigPermitted ||
                                             await DeviceSettingsTabVm.FetchTimeZoneCapabilitiesAsync().ConfigureAwait(true);

        // Fetches run one after another, and a failure does not stop later categories from being
        // fetched.
        bool fetchTimeZoneSettingsResult = !SettingsConfigPermitted ||
                                       await DeviceSettingsTabVm.FetchTimeZoneSettingsAsync().ConfigureAwait(true);

        // NTP情報取得
        bool fetchNtpSettingsResult = !SettingsConfigPermitted ||
                                      await DeviceSettingsTabVm.FetchNtpSettingsAsync().ConfigureAwait(true);

        // OSD設定情報取得
        bool fetchOsdSettingsResult = !SettingsConfigPermitted ||
                                      await DeviceSettingsTabVm.FetchOsdSettingsAsync().ConfigureAwait(true);

        // Port mapping設定情報取得
        bool fetchPortMapSettingsResult = !SettingsConfigPermitted ||
                                          await NetworkServicesTabVm.FetchPortMappingSettingsAsync().ConfigureAwait(true);

        // IPフィルタ設定情報取得
        bool fetchIpFilterSettingsResult = !SettingsConfigPermitted ||
                                           await NetworkServicesTabVm.FetchIpFilterSettingsAsync().ConfigureAwait(true);

        // DDNS設定情報取得
        bool fetchDdnsSettingsResult = !SettingsConfigPermitted ||
                                       await NetworkServicesTabVm.FetchDdnsSettingsAsync().ConfigureAwait(true);

        // Trigger设置信息抓取
        bool fetchTriggerSettingsResult = !SettingsConfigPermitted ||
                                          await TriggerSettingsTabVm.FetchTriggerSettingsAsync().ConfigureAwait(true);

        // メンテナンス設定の更新
        MaintenanceTabVm.UpdateMaintenanceSettings();

        // 各コンポーネントに対して取得メソッドが成功したかを判定（一つでも失敗したら success を更新しない）
        if (fetchGeneralResult &&
            fetchCapabilitiesResult && fetchStreamSettingsResult &&
            fetchSensorSettingsResult &&
            fetchNetworkSettingsResult && fetchPortSettingsResult &&
            fetchTimeZoneCapabilitiesResult && fetchTimeZoneSettingsResult &&
            fetchNtpSettingsResult && fetchOsdSettingsResult && fetchCvbsResult &&
            fetchTriggerSettingsResult &&
            fetchPortMapSettingsResult && fetchIpFilterSettingsResult && fetchDdnsSettingsResult)
        {
            // Example: with SettingsConfigPermitted and SensorSettingsPermitted both false, every
            // gated result is true, so success depends only on the device information fetch, which
            // is never skipped.
            fetchAllSuccess = true;
            this.UpdateActionStatusText("ViewModel.MainWindowViewModel.Status.CameraSettingsFetched");
        }
        else
        {
            this.UpdateActionStatusText("ViewModel.MainWindowViewModel.Status.CameraSettingsFetchFailed");
        }

        // ログイン・インポート処理終了後に各ボタンを有効化
        DispatcherTimer.RunOnce(() =>
        {
            // The deferred callback runs whether or not the fetch succeeded.
            DevInfoTabVm.SetDeviceNameButtonEnabled = true;
            StreamSettingsTabVm.StreamSettingsButtonsEnabled = true;
            SensorSettingsTabVm.SensorSettingsButtonsEnabled = true;
            // デバイス設定タブ：OSD 描画処理中は無効なので、描画終了後に有効化
            if (!App.ModelServices.DeviceSettingsQueryInProgress)
            {
                // If a device settings query is still running at this moment, these buttons stay
                // disabled here.
                DeviceSettingsTabVm.DeviceSettingsButtonsEnabled = true;
            }

            // ログアウト要求中でなければログインボタンを有効化
            if (!isLogoutRequested)
            {
                // Skipped while a logout is in progress, so LogoutButtonPressedAsync keeps control
                // of the login button.
                LoginButtonEnabled = true;
            }
        }, TimeSpan.FromSeconds(3.0));

        return fetchAllSuccess;
    }

    /// <summary>
    /// ステータスメッセージを表示する
    /// </summary>
    /// <param name="key"></param>
    /// <param name="args"></param>
    public void SetActionStatus(string key, params object[] args)
    {
        // Unlike UpdateActionStatusText, this sets the message without scheduling it to be
        // cleared. UpdateActionStatusText captures ActionStatusVersion and clears the message
        // after five seconds only if that version is unchanged, so a newer message is never erased
        // by an older timer.
        App.ModelServices.SetActionStatus(key, args);
    }

    /// <summary>
    /// ステータスメッセージを表示し，一定時間後に，ただしもし直後に次のメッセージが上書きされていたら消さないで消去する
    /// </summary>
    /// <param name="key"></param>
    /// <param name="args"></param>
    public void UpdateActionStatusText(string key, params object[] args)
    {
        // e.g. status-text の内容を，キーワードから一意に決定  
        App.ModelServices.SetActionStatus(key, args);

        // その「version」を保持しておくことで...
        int version = App.ModelServices.ActionStatusVersion;

        // 一定時間後に再度，status-text のバージョンを取得する
        DispatcherTimer.RunOnce(() =>
        {
            // で，「もし」取得したバージョンが変化していなかったら…
            if (App.ModelServices.ActionStatusVersion == version)
            {
                // 作成時のバージョンと再取得したバージョンが同じならば，直後に上書きされていないので，メッセージを消しておく
                App.ModelServices.ClearActionStatus();
            }

        }, TimeSpan.FromSeconds(5.0));
    }

    private async Task AssignUserPrivilegesAsync()
    {
        this.log.Info("Assigning current user privileges...");
        // Depends on FetchCurrentUserAsync having filled CurrentUser beforehand.
        User? user = this.UserSettingsTabVm.CurrentUser;
        if (user == null)
        {
            await NotifyPrivilegeFetchFailedAsync();
            ApplyMinimalPrivileges();
            return;
        }

        var currentPrivileges = user.PrivilegeList;
        // A user with no privilege entries is treated like a failed fetch and limited to live
        // view.
        if (currentPrivileges == null || currentPrivileges.Count == 0)
        {
            await NotifyPrivilegeFetchFailedAsync();
            ApplyMinimalPrivileges();
            return;
        }

        // Flags are only ever set to true here; any already true stay true, since clearing happens
        // only in the logout and disconnect paths.
        foreach (PrivilegeInfo priv in currentPrivileges)
        {
            ApplyPrivilegeCode(priv.Privilege);
        }
    }

    /// <summary>
    /// Wraps the localized message in a DalsanixException so it goes through the same error dialog
    /// as camera failures, with the camera error title.
    /// </summary>
    private async Task NotifyPrivilegeFetchFailedAsync()
    {
        await ShowErrorAsync(new DalsanixException(L("ViewModel.MainWindowViewModel.Message.PrivilegeFetchFailed")),
                ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"))
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Live view stays allowed; every other permission and log export is turned off.
    /// </summary>
    private void ApplyMinimalPrivileges()
    {
        LiveViewPermitted = true;
        SensorSettingsPermitted = false;
        PlaybackPermitted = false;
        BackupPermitted = false;
        RecordPolicyPermitted = false;
        DiskConfigPermitted = false;
        PrivilegeManagerPermitted = false;
        SettingsConfigPermitted = false;
        SysMaintenancePermitted = false;
        MaintenanceTabVm.IsLogExportEnabled = false;
    }

    /// <summary>
    /// Each known code sets exactly one permission, and the last one enables log export on the
    /// maintenance tab; unknown codes change nothing.
    /// </summary>
    private void ApplyPrivilegeCode(string privilege)
    {
        switch (privilege)
        {
            case "9100000001":
                this.LiveViewPermitted = true;
                break;
            case "9100000002":
                this.SensorSettingsPermitted = true;
                break;
            case "9200000001":
                this.PlaybackPermitted = true;
                break;
            case "9200000002":
                this.BackupPermitted = true;
                break;
            case "9200000008":
                this.RecordPolicyPermitted = true;
                break;
            case "9200000016":
                this.DiskConfigPermitted = true;
                break;
            case "9400000002":
                this.PrivilegeManagerPermitted = true;
                break;
            case "9500000001":
                this.SettingsConfigPermitted = true;
                break;
            case "9500000002":
                this.SysMaintenancePermitted = true;
                break;
            case "9600000001":
                this.MaintenanceTabVm.IsLogExportEnabled = true;
                break;
        }
    }

    /// <summary>
    /// Public setter for IsImportingSettings so other code can mark an import without touching the
    /// generated property.
    /// </summary>
    public void SetImportingSettingsFlag(bool flag)
    {
        IsImportingSettings = flag;
    }
}
