/*
 * Builds dialog windows with a row of localized buttons and hands back the user's choice as a
 * task. Each static method creates the window, fills its content, adds buttons for the requested
 * set, and completes a TaskCompletionSource when the window's Closed event fires. A button click
 * stores its result and then closes the window, so the task resolves only after closing.
 * ShowWithLink swaps the content area for an update notice whose link text opens a URL through the
 * shell.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using DrameTo.Localization;

namespace DrameTo.Views;

public partial class MessageBox : Window
{
    public enum MessageBoxResult { Ok, Cancel, Yes, No }
    public enum MessageBoxButtons { Ok, OkCancel, YesNo, YesNoCancel }

    public MessageBox()
    {
        // Loads the XAML layout, which must hold the "Text" and "Buttons" controls that Show looks
        // up by name.
        InitializeComponent(true);
    }

    public static Task<MessageBoxResult> Show(Window parent, string text, string title, MessageBoxButtons buttons)
    {
        var res = MessageBoxResult.Ok;

        var msgbox = new MessageBox()
        {
            Title = title
        };

        (msgbox.FindControl<TextBlock>("Text") ?? throw new InvalidOperationException("MessageBox Text block not found.")).Text = text;
        // A missing text block or button panel throws at once rather than showing a dialog with no
        // way to answer.
        var buttonPanel = (msgbox.FindControl<StackPanel>("Buttons") ?? throw new InvalidOperationException("MessageBox Buttons panel not found."));

        void addButton(string caption, MessageBoxResult r, bool def = false)
        {
            var btn = new Button { Content = caption };
            // The result is stored before Close, because the Closed handler reads it to complete
            // the task.
            btn.Click += (_, __) => { res = r; msgbox.Close(); };
            buttonPanel.Children.Add(btn);
            // Each later default overwrites an earlier one, so the last default added is what
            // closing without a click returns.
            if (def) res = r;
        }

        // Default trace: Ok gives Ok; OkCancel sets Ok then Cancel, giving Cancel; YesNo gives No;
        // YesNoCancel sets No then Cancel, giving Cancel.
        if (buttons == MessageBoxButtons.Ok || buttons == MessageBoxButtons.OkCancel)
            addButton(L("Common.Button.Ok"), MessageBoxResult.Ok, true);
        if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
        {
            addButton(L("Common.Button.Yes"), MessageBoxResult.Yes);
            addButton(L("Common.Button.No"), MessageBoxResult.No, true);
        }
        if (buttons == MessageBoxButtons.OkCancel || buttons == MessageBoxButtons.YesNoCancel)
            addButton(L("Common.Button.Cancel"), MessageBoxResult.Cancel, true);

        var tcs = new TaskCompletionSource<MessageBoxResult>();
        // Completion rests on Closed rather than on the ShowDialog task, so a window closed by any
        // route still resolves with the current result.
        msgbox.Closed += (_, _) => tcs.TrySetResult(res);
        // With a parent the dialog is modal to it; with null it opens as an independent window,
        // and the returned task is the only way to learn the answer.
        if (parent != null)
            msgbox.ShowDialog(parent);
        else
            msgbox.Show();

        return tcs.Task;
    }

    public static Task<MessageBoxResult> ShowWithLink(Window parent, string title, string headerText, string currentVersion, string latestVersion, string linkUrl, MessageBoxButtons buttons)
    {
        var res = MessageBoxResult.Ok;
        var msgbox = new MessageBox() { Title = title };

        // Build custom layout for multi-line + link inside host border
        var host = msgbox.FindControl<Border>("ContentHost");
        // Each text block caps its width at 520 and wraps, so long version strings grow the dialog
        // downwards rather than sideways.
        var panel = new StackPanel
        {
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Spacing = 6,
            MaxWidth = 520
        };
        panel.Children.Add(new TextBlock
        {
            Text = headerText,
            FontWeight = FontWeight.SemiBold,
            FontSize = 16,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            MaxWidth = 520
        });
        // Two localized format strings, each filled with one version, are joined by a newline into
        // a single block.
        panel.Children.Add(new TextBlock
        {
            Text = string.Format(L("Common.Update.CurrentFormat"), currentVersion) + "\n" + string.Format(L("Common.Update.LatestFormat"), latestVersion),
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            MaxWidth = 520
        });
        panel.Children.Add(new TextBlock
        {
            Text = L("Common.Update.InstallPrompt"),
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            MaxWidth = 520
        });
        var link = new TextBlock
        {
            Text = string.Format(L("Common.Update.DownloadVersionFormat"), latestVersion),
            Foreground = Brush.Parse("#FDEC50"),
            TextDecorations = TextDecorations.Underline,
            TextAlignment = TextAlignment.Center,
            Margin = new Avalonia.Thickness(4,0,4,6),
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            MaxWidth = 520,
            Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch
        };
        // Pressing the link opens the URL but leaves the dialog open and its result unchanged.
        link.PointerPressed += (_, __) => OpenUrl(linkUrl);
        panel.Children.Add(link);

        // Without a "ContentHost" border the notice is dropped and the dialog shows only the
        // default layout and buttons.
        if (host != null)
            host.Child = panel;

        // Unlike the content host, the button panel is required, since the dialog cannot be
        // answered without it.
        var buttonPanel = (msgbox.FindControl<StackPanel>("Buttons") ?? throw new InvalidOperationException("MessageBox Buttons panel not found."));

        void addButton(string caption, MessageBoxResult r, bool def = false)
        {
            var btn = new Button { Content = caption };
            btn.Click += (_, __) => { res = r; msgbox.Close(); };
            buttonPanel.Children.Add(btn);
            if (def) res = r;
        }
        if (buttons == MessageBoxButtons.Ok || buttons == MessageBoxButtons.OkCancel)
            addButton(L("Common.Button.Ok"), MessageBoxResult.Ok, true);
        if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
        {
            addButton(L("Common.Button.Yes"), MessageBoxResult.Yes);
            addButton(L("Common.Button.No"), MessageBoxResult.No, true);
        }
        if (buttons == MessageBoxButtons.OkCancel || buttons == MessageBoxButtons.YesNoCancel)
            addButton(L("Common.Button.Cancel"), MessageBoxResult.Cancel, true);

        var tcs = new TaskCompletionSource<MessageBoxResult>();
        msgbox.Closed += (_, _) => tcs.TrySetResult(res);
        if (parent != null)
            msgbox.ShowDialog(parent);
        else
            msgbox.Show();
        return tcs.Task;
    }

    /// <summary>
    /// Reads the string for a key from the shared localization instance at the moment each dialog
    /// is built.
    /// </summary>
    private static string L(string key) => LocalizationManager.Instance[key];

    private static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler; any
            // exception is discarded, so a failed launch shows nothing.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch { /* ignore */ }
    }
}
