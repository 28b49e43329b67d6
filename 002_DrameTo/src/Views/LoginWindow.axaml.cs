/*
 * Sets up the login window, focuses its address box once the box is in the visual tree, and moves
 * the caret after any text on focus.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace DrameTo.Views
{
    public partial class LoginWindow : Window
    {
        private TextBox ipAddrTextbox;

        public LoginWindow()
        {
            InitializeComponent();
            // A missing box fails at construction, so the handlers never see a null field.
            ipAddrTextbox = this.Find<TextBox>("IpAddrTextbox") ?? throw new System.InvalidOperationException("IpAddrTextbox not found.");

            ipAddrTextbox.AttachedToVisualTree += (s, e) =>
            {
                ipAddrTextbox.Focus();
            };
        }

        protected override void OnGotFocus(GotFocusEventArgs e)
        {
            base.OnGotFocus(e);
            // Null text counts as length 0, putting the caret at index 0.
            int txtLength = ipAddrTextbox.Text?.Length ?? 0;
            ipAddrTextbox.CaretIndex = txtLength;
        }
    }
}
