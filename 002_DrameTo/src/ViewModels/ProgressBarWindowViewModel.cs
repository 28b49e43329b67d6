/*
 * Holds observable state for a progress window: callers push values through UpdateProgress, bound
 * views read DisplayText, and RequestClose raises OnRequestClose for whoever closes the window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace DrameTo.ViewModels
{
    public partial class ProgressBarWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// DisplayText is computed from this field, so changes must also notify DisplayText for
        /// bound text to refresh.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(DisplayText))]
        private double progressVal;

        [ObservableProperty]
        private double min;

        [ObservableProperty]
        private double max;

        [ObservableProperty]
        private string title = string.Empty;

        [ObservableProperty, NotifyPropertyChangedFor(nameof(DisplayText))]
        private string taskName = string.Empty;

        public ProgressBarWindowViewModel(string title, string taskName, double min, double max)
        {
            Title = title;
            TaskName = taskName;
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Fills in fixed sample values when no arguments are given.
        /// </summary>
        public ProgressBarWindowViewModel()
        {
            Title = "Camera Firmware Upload";
            TaskName = "Uploading";
            Min = 0;
            Max = 100;
            ProgressVal = 50.0555895553;
        }

        public string DisplayText
        {
            // Min and Max are not used, so the raw value is shown with one decimal: 50.0555895553
            // becomes "Uploading... 50.1%".
            get { return TaskName + "... " + this.ProgressVal.ToString("0.0") + "%"; }
        }

        public event EventHandler OnRequestClose;

        public void UpdateProgress(double newValue)
        {
            this.ProgressVal = newValue;
        }

        public void RequestClose()
        {
            // Nothing happens if no handler is subscribed.
            OnRequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
