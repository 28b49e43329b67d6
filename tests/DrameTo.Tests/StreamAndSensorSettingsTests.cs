/*
 * Tests the stream and sensor settings tabs against the fixture's camera, logging in through
 * Session and reading the camera back through App.ModelServices to see what each tab stored. Most
 * tests change a value on one side, either on the camera directly or in a tab view model, then
 * refresh or apply and compare the other side. The bitrate range test builds a bare
 * StreamSettingsTabViewModel with no login, and the binding test needs no camera at all. The
 * "camera" collection shares one camera across test classes, so tests that move stream 1 or the
 * sensor put the values they depend on back before they end.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using BeldaVo;
using DrameTo.Converters;
using DrameTo.Helpers;
using DrameTo.Localization;
using DrameTo.Models;
using DrameTo.ViewModels;
using DrameTo.Views;

namespace DrameTo.Tests;

/// <summary>
/// Stream and sensor settings tabs (issue 5): refresh, edit, apply through the tab view models and
/// BeldaVoModel (App.ModelServices) against the camera stand-in; the bitrate range check; the
/// WDR / 60 fps rule.
/// </summary>
[Collection("camera")]
public class StreamAndSensorSettingsTests(CameraFixture camera)
{
    /// <summary>
    /// Expected texts are read from the program's own LocalizationManager, so they match whatever
    /// the view models were given.
    /// </summary>
    private static string L(string key) => LocalizationManager.Instance[key];

    /// <summary>
    /// Pulls every "(code,value)" pair out of the raw JSON text into a dictionary keyed by code;
    /// the value may be negative, so "(16,1)" gives 16 → 1. ToDictionary throws if a code appears
    /// twice.
    /// </summary>
    private static Dictionary<int, int> Codes(SensorSettings s) =>
        Regex.Matches(s.ToJsonRaw(), @"\((\d+),(-?\d+)\)").ToDictionary(m => int.Parse(m.Groups[1].Value), m => int.Parse(m.Groups[2].Value));

    /// <summary>Sets stream 1's codec and frame rate on the camera, then refreshes the tab.</summary>
    private static async Task SetStream1Async(StreamSettingsTabViewModel st, int enc, int fps)
    {
        // Reads stream settings from the camera, not from the tab, so only stream 1's codec and
        // fps change while the other streams keep what the camera holds.
        var s = await App.ModelServices.FetchSelectedStreamSettings();
        (s.Data[0].VEnc, s.Data[0].Fps) = (enc, fps);
        // The apply must succeed before the refresh, or the tab would reload the old values.
        Assert.True(await App.ModelServices.ApplyStreamSettings(s));
        // The refresh gives the tab a StreamSettings object holding the new codec and fps, which
        // is what the WDR checks read.
        await st.RefreshStreamSettingsButtonPressedAsync();
    }

    [AvaloniaFact]
    public async Task RefreshShowsTheCamerasCurrentStreams()
    {
        // LoginAsync keeps the running session when it is already logged in as the default user on
        // this fixture's port.
        var st = (await Session.LoginAsync(camera)).StreamSettingsTabVm;
        var cam = await App.ModelServices.FetchSelectedStreamSettings();
        (cam.Data[2].Fps, cam.Data[2].IfInt, cam.Data[2].Bps, cam.Data[2].Quality) = (10, 20, 900, 3);
        // The four changed stream-3 values go straight to the camera, past the tab, so only a
        // refresh can bring them into the tab.
        Assert.True(await App.ModelServices.ApplyStreamSettings(cam));

        await st.RefreshStreamSettingsButtonPressedAsync();

        var s3 = st.StreamSettings.Data[2];
        // A null IfInt becomes -1, which makes the tuple unequal instead of throwing.
        Assert.Equal((10, 20, 900, 3), (s3.Fps, s3.IfInt ?? -1, s3.Bps, s3.Quality));
        // The bitrate is also kept as text for the edit box, so 900 must come back as "900".
        Assert.Equal("900", st.Bps3);
        // The frame-rate and I-frame lists are rebuilt on refresh and must now offer the camera's
        // values.
        Assert.Contains(10, st.Fps3Items);
        Assert.Contains(20, st.Iframe3Items);
        Assert.Equal(cam.Data[0].VEnc, st.Enc1SelectedItem);
        Assert.Equal(cam.Data[0].VEncLevel, st.EncLevel1SelectedItem);
        Assert.Equal(cam.Data[0].BitType, st.BitType1SelectedItem);
        // A width of 1920 maps to the 1080p item and any other width is expected as 720p, so this
        // holds only while stream 1 is at one of those two.
        Assert.Equal(cam.Data[0].Width == 1920 ? Constants.RES1080P : Constants.RES720P, st.Res1SelectedItem);
    }

    [AvaloniaFact]
    public async Task TheCodecRebuildsTheListsAndAnOutOfRangeBitrateBlocksApply()
    {
        var st = (await Session.LoginAsync(camera)).StreamSettingsTabVm;
        // Brings the tab in step with the camera before the edits.
        await st.RefreshStreamSettingsButtonPressedAsync();
        // Stream 1 as the camera has it, kept to show later that the refused apply stored nothing.
        var before = (await App.ModelServices.FetchSelectedStreamSettings()).Data[0];

        st.Enc1SelectedItem = 2;                                   // MJPEG
        st.Res1SelectedItem = Constants.RES1080P;
        // MJPEG at 1080p narrows the level and I-frame lists to just 0, caps the frame rate at 12
        // and pulls the current fps down to it, and sets the range to 8000–12000.
        Assert.Equal([0], st.EncLevel1Items);
        Assert.Equal([0], st.Iframe1Items);
        Assert.Equal(12, st.Fps1Items.Max());
        Assert.Equal(12, st.StreamSettings.Data[0].Fps);
        Assert.Equal((8000, 12000), (st.MinBps1, st.MaxBps1));
        // 4096 lies below the MJPEG minimum of 8000, so the field is flagged out of range.
        st.Bps1 = "4096";
        Assert.False(st.IsBps1InRange);
        Assert.Equal(L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsOutOfRange"), st.Bps1ErrorMsg);

        // The apply runs inside AnsweringDialogs, which closes the box the refused bitrate raises
        // and collects its text.
        var texts = await Session.AnsweringDialogs(() => st.PushStreamSettingsAsync());

        Assert.Contains(texts, t => t.Contains("Bps1"));
        // The camera still has the old codec, so the refused apply did not store MJPEG.
        Assert.Equal(before.VEnc, (await App.ModelServices.FetchSelectedStreamSettings()).Data[0].VEnc);
        st.Enc1SelectedItem = 8;                                   // H.265
        // H.265 rebuilds the lists again: level 2 only, selected and written into the data, and a
        // 500–12000 range in which the 4096 left from before is valid.
        Assert.Equal([2], st.EncLevel1Items);
        Assert.Equal((2, 2), (st.EncLevel1SelectedItem, st.StreamSettings.Data[0].VEncLevel));
        Assert.Equal((500, 12000), (st.MinBps1, st.MaxBps1));
        Assert.True(st.IsBps1InRange);
        await st.RefreshStreamSettingsButtonPressedAsync();        // drop the edits
        // Every edit, including the fps MJPEG lowered, is replaced by the camera's values.
        Assert.Equal((before.VEnc, before.Fps, before.VEncLevel), (st.Enc1SelectedItem, st.StreamSettings.Data[0].Fps, st.StreamSettings.Data[0].VEncLevel));
    }

    [AvaloniaFact]
    public async Task ApplyStoresTheStreamAndRefreshShowsIt()
    {
        var st = (await Session.LoginAsync(camera)).StreamSettingsTabVm;
        await st.RefreshStreamSettingsButtonPressedAsync();

        // Stream 2 is edited as the view would: codec and resolution through the selected items,
        // fps straight on the data, bitrate as text.
        st.Enc2SelectedItem = 1;                                   // H.264
        st.Res2SelectedItem = Constants.RESVGA;
        st.StreamSettings.Data[1].Fps = 15;
        st.Bps2 = "2500";
        // H.264 at VGA allows 100–3000, so 2500 is in range.
        Assert.Equal((100, 3000), (st.MinBps2, st.MaxBps2));
        await st.ApplyStreamSettingsButtonPressedAsync();

        var cam = (await App.ModelServices.FetchSelectedStreamSettings()).Data[1];
        // The VGA item reaches the camera as 640×480.
        Assert.Equal((1, 640, 480, 15, 2500), (cam.VEnc, cam.Width, cam.Height, cam.Fps, cam.Bps));
        // A bad value typed after the apply must not survive the refresh.
        st.Bps2 = "1";
        await st.RefreshStreamSettingsButtonPressedAsync();
        Assert.Equal((1, Constants.RESVGA, "2500", 15), (st.Enc2SelectedItem, st.Res2SelectedItem, st.Bps2, st.StreamSettings.Data[1].Fps));
    }

    [AvaloniaFact]
    public void TheBitrateMustLieWithinTheRangeOfTheChosenStream()
    {
        // Built without a login: only the ranges are set, with Bps2 at the top and Bps3 at the
        // bottom of their ranges.
        var st = new StreamSettingsTabViewModel
        {
            MinBps1 = 500, MaxBps1 = 12000, MinBps2 = 100, MaxBps2 = 6000, MinBps3 = 100, MaxBps3 = 1500,
            Bps2 = "6000", Bps3 = "100"
        };

        // 12000 equals the maximum, so the range includes its upper bound.
        st.Bps1 = "12000";
        Assert.True(st.IsBps1InRange && st.IsUserBitrateEntryValid());
        // Each bad entry gets its own tooltip: one above 12000, one below 500, empty text, and a
        // number that is not an integer.
        foreach (var (text, key) in new[] { ("12001", "BpsOutOfRange"), ("499", "BpsOutOfRange"), ("", "BpsRequired"), ("1.5", "BpsNumeric") })
        {
            st.Bps1 = text;
            Assert.False(st.IsBps1InRange);
            Assert.Equal(L("ViewModel.StreamSettingsTabViewModel.Tooltip." + key), st.Bps1ErrorMsg);
        }
        st.Bps1 = "4096";
        st.Bps3 = "1501";
        // With Bps1 back in range, only Bps3 (1501, one over its 1500 maximum) is wrong, and
        // IsUserBitrateEntryValid throws rather than returning false.
        var error = Assert.Throws<UserInputException>(() => st.IsUserBitrateEntryValid());
        Assert.Contains("Bps3", error.Message);
        Assert.DoesNotContain("Bps1", error.Message);
        // The range hint is the localized format filled with stream 3's bounds, 100 and 1500.
        Assert.Equal(string.Format(L("View.StreamSettingsTab.RangeFormat"), 100, 1500), st.Bps3RangeInfo);
    }

    [AvaloniaFact]
    public async Task Stream1At60FpsAndWdrExcludeEachOther()
    {
        var vm = await Session.LoginAsync(camera);
        var (st, sv) = (vm.StreamSettingsTabVm, vm.SensorSettingsTabVm);
        // Stream 1 starts at H.264 and 25 fps, so WDR can be switched on.
        await SetStream1Async(st, enc: 1, fps: 25);
        // Switching WDR on makes the tab fetch stream settings again, which replaces the
        // StreamSettings object; this reference shows when that has happened.
        var old = st.StreamSettings;
        sv.WdrEnabled = true;                                      // its check reads stream 1's fps again
        // Waits until the tab holds a new object, so the check has finished before the push.
        await Session.WaitUntil(() => st.StreamSettings != old);
        Assert.True(await sv.PushSensorSettingsAsync());
        // WideDynamicSwitch 1 on the camera confirms WDR is on.
        Assert.Equal(1, (await App.ModelServices.FetchSensorSettings()).ImageEnhancementSettings.WideDynamicSwitch);

        var texts = await Session.AnsweringDialogs(async () =>
        {
            // Asking for 60 fps with WDR on shows the stream tab's conflict message and the fps is
            // put back, so the wait ends once it is no longer 60.
            st.StreamSettings.Data[0].Fps = 60;
            await Session.WaitUntil(() => st.StreamSettings.Data[0].Fps != 60);
        });
        Assert.Equal([L("ViewModel.StreamSettingsTabViewModel.Message.WdrFpsConflict")], texts);
        // The fps returns to the 25 it had.
        Assert.Equal(25, st.StreamSettings.Data[0].Fps);

        sv.WdrEnabled = false;
        Assert.True(await sv.PushSensorSettingsAsync());
        // With WDR off the camera accepts 60 fps, which sets up the opposite case.
        await SetStream1Async(st, enc: 1, fps: 60);
        texts = await Session.AnsweringDialogs(async () =>
        {
            // Now switching WDR on is refused by the sensor tab, which turns the switch back off.
            sv.WdrEnabled = true;
            await Session.WaitUntil(() => !sv.WdrEnabled);
        });
        Assert.Equal([L("ViewModel.SensorSettingsTabViewModel.Message.WdrFpsConflict")], texts);
        // Leaves stream 1 at 25 fps for the tests that follow.
        await SetStream1Async(st, enc: 1, fps: 25);
    }

    [AvaloniaFact]
    public void ABoundViewFollowsTheSelectedStreamsCodec()
    {
        var selected = new SelectedStreamSettings { VEnc = "1", VEncLevel = "0" };
        // The [!TextBlock.TextProperty] initializer binds Text to the named property of the
        // DataContext.
        var codec = new TextBlock { DataContext = selected, [!TextBlock.TextProperty] = new Binding(nameof(SelectedStreamSettings.VEnc)) };
        var level = new TextBlock { DataContext = selected, [!TextBlock.TextProperty] = new Binding(nameof(SelectedStreamSettings.VEncLevel)) };

        (selected.VEnc, selected.VEncLevel) = ("8", "2");

        // Both texts follow the change at once, so SelectedStreamSettings raises change
        // notifications for VEnc and VEncLevel.
        Assert.Equal(("8", "2"), (codec.Text, level.Text));
    }

    [AvaloniaFact]
    public async Task SensorEditsAreStoredAsTheChangedCodesAndRefreshShowsTheCamera()
    {
        var sv = (await Session.LoginAsync(camera)).SensorSettingsTabVm;
        await sv.RefreshSensorSettingsButtonPressedAsync();
        // A white-balance label whose binding is not resolved yet is empty.
        Assert.Null(WhiteBalanceModeConverter.Instance.Convert([AvaloniaProperty.UnsetValue, null], typeof(string), null, CultureInfo.CurrentCulture));
        // The tab view is shown in a window so its sliders are live and bound to the view model;
        // the slider check below relies on this.
        var view = new SensorSettingsTab { DataContext = sv };
        var window = new Window { Content = view };
        window.Show();
        // The codes before the edits, to compare with those after the push.
        var before = Codes(await App.ModelServices.FetchSensorSettings());

        var cs = sv.CamSensorSettings;
        (sv.ExpMode, sv.WbMode) = (1, 9);                          // manual exposure, manual white balance
        (cs.WhiteBalanceSettings.RedGain, cs.WhiteBalanceSettings.BlueGain) = (67, 36);
        (cs.SceneSettings.Mirror, cs.ImageSettings.Brightness) = (1, 72);
        (sv.DayNightThreshold, sv.NightDayThreshold) = (80, 70);
        // The push must report success before the camera is read back.
        Assert.True(await sv.PushSensorSettingsAsync());

        var after = Codes(await App.ModelServices.FetchSensorSettings());
        // Keeps only the codes whose value differs from before, sorted; exactly these eight must
        // have changed.
        Assert.Equal([16, 34, 145, 146, 768, 770, 771, 2384], after.Where(kv => before[kv.Key] != kv.Value).Select(kv => kv.Key).Order());
        var nightToDay = view.FindControl<Slider>("transNightToDaySlider")!;
        nightToDay.Value = 95;                                     // kept below day-to-night
        // 95 is clamped to one below the day-to-night threshold of 80, giving 79.
        Assert.Equal(79, sv.NightDayThreshold);

        var cam = await App.ModelServices.FetchSensorSettings();
        (cam.ImageSettings.Saturation, cam.DayNightSettings.DayNightThreshold, cam.DayNightSettings.NightDayThreshold) = (10, 60, 40);
        // Saturation 10 and thresholds 60/40 are written straight to the camera, so only the
        // refresh can bring them in.
        Assert.True(await App.ModelServices.ApplySensorSettings(cam));
        await sv.RefreshSensorSettingsButtonPressedAsync();

        Assert.Equal(1, sv.ExpMode);
        Assert.Equal(9, sv.WbMode);
        Assert.Equal((1, 72, 10), (sv.CamSensorSettings.SceneSettings.Mirror, sv.CamSensorSettings.ImageSettings.Brightness, sv.CamSensorSettings.ImageSettings.Saturation));
        // The values pushed earlier survive next to the direct changes, and the slider follows
        // NightDayThreshold to 40.
        Assert.Equal((60, 40, 40.0), (sv.DayNightThreshold, sv.NightDayThreshold, nightToDay.Value));
        window.Close();
    }
}
