/*
 * Runs a required-update step at startup for direct installs, using Velopack. When the app is an
 * installed Velopack app and the server offers a newer release, the code downloads it, shows a
 * small progress window, then applies it and restarts. The check has a 15-second limit. A timeout,
 * an exception during the check, or no newer release all return true, so startup continues. Once
 * an update is found, the method always returns false, whether it installs or fails. On failure it
 * shows an error dialog that can open the download page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Velopack;

namespace Telvotia.App.Services;

/// <summary>
/// Prüft bei jedem Start einer Direktinstallation, ob der Server eine höhere Ausgabe
/// bereitstellt, und installiert sie ohne Rückfrage, bevor der eigentliche Client startet.
/// </summary>
public static class AppUpdateService
{
    /// <summary>
    /// Plain code-built window with a fixed-width status line over a 0–100 bar, shown without being
    /// modal while the download is awaited.
    /// </summary>
    private sealed class UpdateProgressWindow : Window
    {
        private readonly TextBlock _status;
        private readonly ProgressBar _bar;
        /// <summary>
        /// Kept so that each later status text names the same target version.
        /// </summary>
        private readonly string _version;

        public UpdateProgressWindow(string version)
        {
            _version = version;

            Title = "TELVOTIA";
            Width = 420;
            // The width stays at 420 while the height follows the wrapped status text.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.SingleBorderWindow;

            ShowInTaskbar = true;
            Background = Brushes.White;

            _status = new TextBlock
            {
                Text = $"Updating TELVOTIA to {version}… 0%",
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromRgb(17, 24, 39)),
                Margin = new Thickness(0, 0, 0, 12),
            };
            _bar = new ProgressBar
            {
                Minimum = 0,
                Maximum = 100,
                Height = 8,
                Foreground = new SolidColorBrush(Color.FromRgb(227, 28, 35)),
            };

            Content = new StackPanel
            {
                Margin = new Thickness(24),
                Children = { _status, _bar },
            };
        }

        public void SetProgress(int percent)
        {
            // Out-of-range reports are pinned, so 130 shows 100% and -5 shows 0%.
            var value = Math.Clamp(percent, 0, 100);
            _bar.Value = value;
            _status.Text = $"Updating TELVOTIA to {_version}… {value}%";
        }

        public void SetInstalling()
        {
            // The apply phase gives no percentage, so the bar switches to an endless animation.
            _bar.IsIndeterminate = true;
            _status.Text = $"Installing TELVOTIA {_version}. TELVOTIA restarts in a moment.";
        }
    }

    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Gibt true zurück, wenn der Start fortgesetzt werden soll; false, wenn ein Update
    /// installiert wird oder daran gescheitert ist.
    /// </summary>
    public static async Task<bool> CheckAndApplyMandatoryAsync()
    {
        // Other distribution channels update some other way and are never blocked here.
        if (!AppDistribution.IsDirectInstall)
        {
            return true;
        }

        UpdateManager manager;
        UpdateInfo? update;
        try
        {
            manager = new UpdateManager("https://updates.example/static/app/win-x64");
            // A process not running from a Velopack install has nothing to update, so startup
            // continues.
            if (!manager.IsInstalled)
            {
                return true;
            }

            var check = manager.CheckForUpdatesAsync();
            // The check task is not cancelled on timeout. It keeps running, but its result is
            // ignored.
            if (await Task.WhenAny(check, Task.Delay(CheckTimeout)) != check)
            {
                AppLog.Info("update", "Update check timed out; starting without it.");
                return true;
            }

            update = await check;
        }
        catch (Exception ex)
        {
            AppLog.Write(ex, "update-check");
            return true;
        }

        // A null result means the server has no newer release.
        if (update is null)
        {
            return true;
        }

        var version = update.TargetFullRelease.Version.ToString();

        AppLog.Info("update", $"Required update {version} found.");
        var window = new UpdateProgressWindow(version);
        window.Show();
        try
        {
            await manager.DownloadUpdatesAsync(update, percent =>
            {
                // The progress callback only posts the update to the window's dispatcher and does
                // not wait for it.
                window.Dispatcher.InvokeAsync(() => window.SetProgress(percent));
            });
            window.SetInstalling();

            // Kehrt nach Start des neuen Pakets nicht zu uns zurück.
            manager.ApplyUpdatesAndRestart(update.TargetFullRelease);
            return false;
        }
        catch (Exception ex)
        {
            // The log path is null when the log could not be written.
            var failed = AppLog.Write(ex, "update-apply");
            window.Close();
            var message =
                $"TELVOTIA {version} is required, but the update could not be installed.\n\n" +
                "Select OK to open the download page and install the latest TELVOTIA from there, " +
                "or start TELVOTIA again later.";
            // The log location is added only when the exception was actually written.
            if (!string.IsNullOrEmpty(failed))
            {
                message += Environment.NewLine + Environment.NewLine + $"Details were saved to {failed}.";
            }

            var ok = System.Windows.MessageBox.Show(
                message,
                "TELVOTIA",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Error,
                MessageBoxResult.OK);
            if (ok == MessageBoxResult.OK)
            {
                AppInfo.TryOpenExternal("https://www.product.example/download#no-store");
            }

            // Startup stops even after a failed install, so the older version does not start.
            return false;
        }
    }
}
