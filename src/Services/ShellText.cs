namespace Telvotia.App.Services;

/// <summary>User-visible copy in the small native shell owned by the app assembly.</summary>
public static class ShellText
{
    /// <summary>
    /// Caption text for the window title; the next four are the caption button labels.
    /// </summary>
    public const string AppTitle = "TELVOTIA";
    public const string Minimize = "Minimize";
    public const string Maximize = "Maximize";
    public const string Restore = "Restore";
    public const string Close = "Close";

    /// <summary>
    /// Asked on close only while Hex Editor changes are unsaved; the answer decides whether the
    /// window closes.
    /// </summary>
    public const string UnsavedHexChanges =
        "You have unsaved Hex Editor changes. Close TELVOTIA anyway?";

    /// <summary>
    /// Shown when startup fails; LogSaved can follow with where the details went.
    /// </summary>
    public const string StartupFailed =
        "TELVOTIA could not start. Try again — if it keeps happening, email support@hexsuite.example.";

    /// <summary>
    /// Format placeholder {0} takes the path the details were written to.
    /// </summary>
    public const string LogSaved = "Details were saved to {0}.";

    public const string WebView2Missing =
        "TELVOTIA needs the Microsoft Edge WebView2 Runtime, which is not installed on this PC.\n\n" +
        "Select OK to open the free download from Microsoft. Install it, then start TELVOTIA again.";

    /// <summary>Update banner while Velopack downloads (first "{0}" version tag, second "{1}" percent 0–99).</summary>
    public const string UpdateDownloading = "Updating TELVOTIA to {0}… {1}%";

    /// <summary>Shown right before the installer relaunches TELVOTIA (single "{0}" version tag).</summary>
    public const string UpdateInstalling = "Installing TELVOTIA {0}. TELVOTIA restarts in a moment.";

    /// <summary>Download failure — steers users towards the direct-download page.</summary>
    public const string UpdateFailed =
        "TELVOTIA {0} is required, but the update could not be installed.\n\n" +
        "Select OK to open the download page and install the latest TELVOTIA from there, " +
        "or start TELVOTIA again later.";

    /// <summary>Direct-download page.</summary>
    public const string DirectSetupPageUrl = "https://hexsuite.example/download#no-store";

    /// <summary>
    /// Shown when the Microsoft Store copy is already installed on the PC, so the direct-download
    /// copy is not needed.
    /// </summary>
    public const string StoreCopyInstalled =
        "TELVOTIA from Microsoft Store is already installed on this PC, so this copy from the direct download is not needed.\n\n" +
        "Select OK: this copy is removed and TELVOTIA opens from Microsoft Store. " +
        "Sign in there with the same email.";

    /// <summary>
    /// Opened from the WebView2Missing prompt after the user selects OK, before TELVOTIA starts
    /// again.
    /// </summary>
    public const string WebView2DownloadUrl =
        "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
}
