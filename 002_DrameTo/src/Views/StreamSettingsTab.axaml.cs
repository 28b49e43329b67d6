/*
 * Keeps three text boxes holding integer text by rolling back any edit that won't parse. Each box
 * has a last-accepted string, and its handler either stores the new text there or writes that
 * string back.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;

namespace DrameTo.Views;

public partial class StreamSettingsTab : UserControl
{
    /// <summary>
    /// Starts empty, so an invalid first entry reverts to an empty box.
    /// </summary>
    string oldTextBps1 = string.Empty;
    string oldTextBps2 = string.Empty;
    string oldTextBps3 = string.Empty;
    TextBox bps1Txb;
    TextBox bps2Txb;
    TextBox bps3Txb;

    public StreamSettingsTab()
    {
        InitializeComponent();

        // Lookups must follow InitializeComponent; a missing name throws instead of leaving a null
        // field.
        bps1Txb = this.Find<TextBox>("Bps1TextBox") ?? throw new InvalidOperationException("Bps1TextBox not found.");
        bps1Txb.PropertyChanged += Bps1Txb_PropertyChanged;

        bps2Txb = this.Find<TextBox>("Bps2TextBox") ?? throw new InvalidOperationException("Bps2TextBox not found.");
        bps2Txb.PropertyChanged += Bps2Txb_PropertyChanged;

        bps3Txb = this.Find<TextBox>("Bps3TextBox") ?? throw new InvalidOperationException("Bps3TextBox not found.");
        bps3Txb.PropertyChanged += Bps3Txb_PropertyChanged;
    }

    private void Bps1Txb_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        // PropertyChanged fires for every property, so matching the stored text skips unrelated
        // changes and the revert itself. Cleared text isn't stored: clear "12", type "x", and "12"
        // returns.
        if (bps1Txb.Text == oldTextBps1 || string.IsNullOrEmpty(bps1Txb.Text))
            return;

        // TryParse accepts a sign or surrounding spaces, such as " -5 ", but rejects "3000000000"
        // as outside int range.
        if (int.TryParse(bps1Txb.Text, out int i))
            oldTextBps1 = bps1Txb.Text;
        else
            bps1Txb.Text = oldTextBps1;
    }

    private void Bps2Txb_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (bps2Txb.Text == oldTextBps2 || string.IsNullOrEmpty(bps2Txb.Text))
            return;

        if (int.TryParse(bps2Txb.Text, out int i))
            oldTextBps2 = bps2Txb.Text;
        else
            bps2Txb.Text = oldTextBps2;
    }

    private void Bps3Txb_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (bps3Txb.Text == oldTextBps3 || string.IsNullOrEmpty(bps3Txb.Text))
            return;

        if (int.TryParse(bps3Txb.Text, out int i))
            oldTextBps3 = bps3Txb.Text;
        else
            bps3Txb.Text = oldTextBps3;
    }
}
