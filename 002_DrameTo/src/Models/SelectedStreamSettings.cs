/*
 * Carries the settings of one selected stream, each held as a string, and derives from
 * ObservableObject to gain OnPropertyChanged. The parameterless constructor sets nothing, so every
 * property starts null until it is assigned.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrameTo.Models
{
    public class SelectedStreamSettings : ObservableObject
    {
        // Only VEnc and VEncLevel raise PropertyChanged; the other properties change without
        // notification.
        public string Chn { get; set; }
        public string Stream { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        private string vEncValue;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change, because it does not go through SetProperty's equality check.
        /// </summary>
        public string VEnc 
        { 
            get => vEncValue;
            set
            {
                vEncValue = value;
                OnPropertyChanged(nameof(VEnc));
            }

        }
        public string Fps { get; set; }
        public string Bps { get; set; }
        public string IfInt { get; set; }
        public string Quality { get; set; }
        public string BitType { get; set; }
        private string vEncLevelValue;
        /// <summary>
        /// Like VEnc, this setter notifies on each assignment without comparing against the old
        /// value.
        /// </summary>
        public string VEncLevel 
        { 
            get => vEncLevelValue; 
            set
            {
                vEncLevelValue = value;
                OnPropertyChanged(nameof(VEncLevel));
            }
        }
        public string IUnit { get; set; }
        public string AEnc { get; set; }
        public string Streamname { get; set; }

        public SelectedStreamSettings()
        {
        
        }
    }
}
