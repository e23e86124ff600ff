using System.Diagnostics;

namespace Telvotia.App.Services;

/// <summary>Version of the app and the way out of the WebView to the system's own programs.</summary>
public static class AppInfo
{
    /// <summary>Chat number for WhatsApp support (placeholder).</summary>
    private const string WhatsAppNumber = "15550100000";

    /// <summary>The app assembly's version, three parts (for example 1.4.2).</summary>
    public static string Version { get; } = typeof(AppInfo).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    /// <summary>
    /// Opens a web or mailto address with the program the system has for it. A failure is logged
    /// and reported as false, never thrown.
    /// </summary>
    public static bool TryOpenExternal(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true })?.Dispose();
            return true;
        }
        catch (Exception ex)
        {
            AppLog.Write(ex, "open-external");
            return false;
        }
    }

    /// <summary>Chat link with the message prefilled; without a message, just the chat.</summary>
    public static string WhatsAppHref(string? message) =>
        string.IsNullOrWhiteSpace(message)
            ? $"https://wa.me/{WhatsAppNumber}"
            : $"https://wa.me/{WhatsAppNumber}?text={Uri.EscapeDataString(message)}";
}

/// <summary>How this copy was installed.</summary>
public static class AppDistribution
{
    /// <summary>True for the direct download (not a packaged Store install); only it updates itself.</summary>
    public static bool IsDirectInstall => !AppPackage.IsPackaged;
}

/// <summary>Письмо в поддержку.</summary>
public static class SupportRequest
{
    private const string Address = "support@vendor.example";

    /// <summary>mailto to support, with the subject escaped when one is given.</summary>
    public static string MailtoHref(string? subject) =>
        string.IsNullOrWhiteSpace(subject)
            ? "mailto:" + Address
            : "mailto:" + Address + "?subject=" + Uri.EscapeDataString(subject);
}
