/*
 * Registers and removes the per-user URL protocol handler for "telvotia" links under
 * HKCU\Software\Classes. EnsureRegistered writes the protocol key, its icon, and the open command
 * that points at an existing executable, and only for unpackaged runs. RemoveIfRegisteredUnder
 * deletes the whole protocol key, but only when IsCommandUnder finds that the stored command's
 * executable lies inside the given install root. Access, security and I/O errors are logged and do
 * not reach the caller.
 */
using Microsoft.Win32;

namespace Telvotia.App.Services;

public static class AppProtocolRegistration
{
    public const string ProtocolName = "telvotia";

    /// <summary>Unverpackter Lauf: registriert <c>HKCU\Software\Classes\telvotia</c> auf <paramref name="exePath"/>,
    /// damit Links mit diesem Protokoll die Desktop-App öffnen. Im verpackten Lauf geschieht nichts.</summary>
    public static void EnsureRegistered(string exePath)
    {
        if (AppPackage.IsPackaged)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
        {
            return;
        }

        try
        {
            // Quoting keeps a path with spaces as one argument in the icon and command values.
            var quotedExePath = '"' + exePath + '"';
            using var root = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProtocolName);
            if (root is null)
            {
                return;
            }

            root.SetValue(string.Empty, "URL:" + ProtocolName.ToUpperInvariant() + " Protocol");
            // The empty value named "URL Protocol" marks the key as a URL scheme handler for the
            // Windows shell.
            root.SetValue("URL Protocol", string.Empty);

            using var icon = root.CreateSubKey("DefaultIcon");
            icon?.SetValue(string.Empty, quotedExePath + ",0");

            using var cmd = root.CreateSubKey(@"shell\open\command");
            // The shell replaces "%1" with the full link that was opened.
            cmd?.SetValue(string.Empty, quotedExePath + " \"%1\"");
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            // Fehlende Rechte werden nur protokolliert.
            AppLog.Write(ex, "protocol-registration");
        }
    }

    /// <summary>Nimmt das Protokoll nur weg, wenn es auf etwas unter <paramref name="installRoot"/> zeigt.</summary>
    public static void RemoveIfRegisteredUnder(string installRoot)
    {
        try
        {
            string? command;
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + ProtocolName + @"\shell\open\command"))
            {
                command = key?.GetValue(string.Empty) as string;
            }

            if (!IsCommandUnder(command, installRoot))
            {
                return;
            }

            // A missing key does not raise an error, so removing an already removed registration
            // does nothing.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProtocolName, throwOnMissingSubKey: false);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            // Fehlende Rechte werden nur protokolliert; die Registrierung bleibt dann stehen.
            AppLog.Write(ex, "protocol-registration");
        }
    }

    /// <summary>
    /// Example: the command "\"C:\\App\\x.exe\" \"%1\"" gives the executable C:\App\x.exe, and the
    /// root "C:\App" becomes "C:\App\", so the result is true. The added separator keeps
    /// C:\Application\x.exe from matching that root.
    /// </summary>
    internal static bool IsCommandUnder(string? command, string installRoot)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            return false;
        }

        // In Anführungszeichen bis zum passenden zweiten, ungequotet bis zum ersten Leerzeichen.
        var trimmed = command.TrimStart();
        string exePart;
        if (trimmed.StartsWith('"'))
        {
            var close = trimmed.IndexOf('"', 1);
            if (close < 0)
            {
                // An opening quote with no closing quote is treated as not under the root.
                return false;
            }

            exePart = trimmed.Substring(1, close - 1);
        }
        else
        {
            var space = trimmed.IndexOf(' ');
            // Without quotes, a path that contains spaces is cut at the first space.
            exePart = space < 0 ? trimmed : trimmed.Substring(0, space);
        }

        try
        {
            var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(installRoot)) + Path.DirectorySeparatorChar;
            var exe = Path.GetFullPath(exePart);
            return exe.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // A path that cannot be parsed is treated as not under the root.
            return false;
        }
    }
}
