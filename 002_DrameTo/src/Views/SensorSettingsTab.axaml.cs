/*
 * Keeps the day-to-night slider above the night-to-day slider: each change handler checks its
 * slider's new value against the other's last accepted value and, if the order would break, sets
 * its slider to one past the other.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using BraneTia;

namespace DrameTo.Views
{
    public partial class SensorSettingsTab : UserControl
    {
        Slider? dnSliderControl;
        /// <summary>
        /// Last accepted values; each handler uses them to skip repeats and as the other slider's
        /// bound.
        /// </summary>
        double dnVal;
        Slider? ndSliderControl;
        double ndVal;

        public SensorSettingsTab()
        {
            InitializeComponent();

            dnSliderControl = this.Find<Slider>("transDayToNightSlider") ?? throw new InvalidOperationException("transDayToNightSlider not found.");
            dnSliderControl.PropertyChanged += DnSliderControl_PropertyChanged;
            dnVal = 0;

            ndSliderControl = this.Find<Slider>("transNightToDaySlider") ?? throw new InvalidOperationException("transNightToDaySlider not found.");
            ndSliderControl.PropertyChanged += NdSliderControl_PropertyChanged;
            ndVal = 0;
        }

        private void NdSliderControl_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            var curNdVal = ndSliderControl!.Value;
            // PropertyChanged fires for every property and again after the write-back below, so
            // equal values return early.
            if (ndVal == curNdVal) // exit if the value is unchanged
                return;
            // With dnVal 10, moving to 12 gives 9; moving to 4 keeps 4.
            var min = curNdVal < dnVal ? curNdVal : dnVal - 1;
            ndVal = min;
            ndSliderControl.Value = ndVal;
        }

        private void DnSliderControl_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            var curDnVal = dnSliderControl!.Value;
            if (dnVal == curDnVal) // exit if the value is unchanged
                return;
            // With ndVal 9, moving to 7 gives 10.
            var max = curDnVal > ndVal ? curDnVal : ndVal + 1;
            dnVal = max;
            dnSliderControl.Value = dnVal;
        }
    }
}
