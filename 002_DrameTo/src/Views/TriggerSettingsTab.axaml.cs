/*
 * Looks up three schedule time pickers and their checkboxes by name, and throws if any is missing.
 * Each checkbox's handler compares its current IsChecked with the last value it saw. When the
 * state differs and the paired picker holds a negative time, that time is reset to midnight. The
 * remembered state starts null, so the first event carrying true or false counts as a change.
 */
using System;
using Avalonia.Controls;
using DrameTo.ViewModels;
using Avalonia.Interactivity;

namespace DrameTo.Views;

public partial class TriggerSettingsTab : UserControl
{
    private TimePicker? sc1TimePicker;
    private CheckBox? sc1Checkbox;
    /// <summary>
    /// Last IsChecked value seen by the first checkbox's handler; null until that handler first
    /// runs.
    /// </summary>
    private bool? wasCheckedSc1 = null;

    private TimePicker? sc2TimePicker;
    private CheckBox? sc2Checkbox;
    private bool? wasCheckedSc2 = null;

    private TimePicker? sc3TimePicker;
    private CheckBox? sc3Checkbox;
    private bool? wasCheckedSc3 = null;

    public TriggerSettingsTab()
    {
        InitializeComponent();

        // Throwing here makes a renamed XAML control fail at construction, so the handlers below
        // can use the null-forgiving operator on these fields.
        sc1TimePicker = this.Find<TimePicker>("ScheduleOneTimePicker") ?? throw new System.InvalidOperationException("ScheduleOneTimePicker not found.");
        sc1Checkbox = this.Find<CheckBox>("ScheduleOneCheckbox") ?? throw new System.InvalidOperationException("ScheduleOneCheckbox not found.");
        sc1Checkbox.PropertyChanged += Sc1Checkbox_PropertyChanged;

        sc2TimePicker = this.Find<TimePicker>("ScheduleTwoTimePicker") ?? throw new System.InvalidOperationException("ScheduleTwoTimePicker not found.");
        sc2Checkbox = this.Find<CheckBox>("ScheduleTwoCheckbox") ?? throw new System.InvalidOperationException("ScheduleTwoCheckbox not found.");
        sc2Checkbox.PropertyChanged += Sc2Checkbox_PropertyChanged;

        sc3TimePicker = this.Find<TimePicker>("ScheduleThreeTimePicker") ?? throw new System.InvalidOperationException("ScheduleThreeTimePicker not found.");
        sc3Checkbox = this.Find<CheckBox>("ScheduleThreeCheckbox") ?? throw new System.InvalidOperationException("ScheduleThreeCheckbox not found.");
        sc3Checkbox.PropertyChanged += Sc3Checkbox_PropertyChanged;
    }

    /// <summary>
    /// PropertyChanged fires for every checkbox property, not only IsChecked, so comparing with
    /// wasCheckedSc1 skips events where the check state stayed the same.
    /// </summary>
    private void Sc1Checkbox_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var isChecked = sc1Checkbox!.IsChecked;

        if (isChecked != wasCheckedSc1)
        {
            if (sc1TimePicker!.SelectedTime.HasValue)
            {
                // Example: a time of -1:30 has Hours -1 and is replaced with 00:00, while 0:30 is
                // kept.
                if (sc1TimePicker.SelectedTime.Value.Hours < 0 || sc1TimePicker.SelectedTime.Value.Minutes < 0)
                {
                    sc1TimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                }
            }
        }

        // Stored on every event, so the next call compares against the newest state.
        wasCheckedSc1 = isChecked;
    }

    /// <summary>
    /// Same steps as the first schedule, applied to schedule two's controls.
    /// </summary>
    private void Sc2Checkbox_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var isChecked = sc2Checkbox!.IsChecked;

        if (isChecked != wasCheckedSc2)
        {
            if (sc2TimePicker!.SelectedTime.HasValue)
            {
                if (sc2TimePicker.SelectedTime.Value.Hours < 0 || sc2TimePicker.SelectedTime.Value.Minutes < 0)
                {
                    sc2TimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                }
            }
        }

        wasCheckedSc2 = isChecked;
    }

    /// <summary>
    /// Same steps as the first schedule, applied to schedule three's controls.
    /// </summary>
    private void Sc3Checkbox_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        var isChecked = sc3Checkbox!.IsChecked;

        if (isChecked != wasCheckedSc3)
        {
            if (sc3TimePicker!.SelectedTime.HasValue)
            {
                if (sc3TimePicker.SelectedTime.Value.Hours < 0 || sc3TimePicker.SelectedTime.Value.Minutes < 0)
                {
                    sc3TimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                }
            }
        }

        wasCheckedSc3 = isChecked;
    }

}
