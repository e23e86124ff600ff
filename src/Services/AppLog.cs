using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Telvotia.App.Services;

/// <summary>
/// Diskrete Logs der nativen Shell.
///
/// Eine Datei pro Tag (<c>app-yyyyMMdd.log</c>), Dateien älter als
/// <see cref="RetentionDays"/> Tage werden beim ersten Schreiben aufgeräumt.
/// Query und Fragment von URLs werden vor dem Schreiben entfernt.
/// </summary>
public static class AppLog
{
    /// <summary>
    /// Log files whose name date is more than this many days before today (UTC) are deleted on the
    /// first write of each process.
    /// </summary>
    public const int RetentionDays = 14;

    /// <summary>
    /// Set to 1 by the first caller of PruneOnce; pruning runs at most once per process, even with
    /// concurrent writers.
    /// </summary>
    private static int _pruned;

    internal static string? DirectoryOverride { get; set; }

    private static readonly Lazy<string> DefaultDirectory = new(ResolveLogDirectory);

    public static string LogDirectory => DirectoryOverride ?? DefaultDirectory.Value;

    /// <summary>Schreibt eine Ausnahme. Gibt den Pfad der Datei zurück, bei einem Fehler null.</summary>
    public static string? Write(Exception exception, string source) =>
        Append(source, exception.ToString());

    /// <summary>Schreibt eine Meldung. Gibt den Pfad der Datei zurück, bei einem Fehler null.</summary>
    public static string? Info(string source, string message) => Append(source, message);

    /// <summary>
    /// Findet URLs mit Query oder Fragment, damit beides nicht im Klartext im Log steht.
    ///
    /// Streng nur hinter Schema oder Pfadanker, damit die MIME-Typen <c>application/xml</c>
    /// und <c>text/html</c> in einem Body stehenbleiben.
    /// </summary>
    private static readonly Regex UrlWithQuery = new(@"(?<url>(?:\b(?:https?|telvotia)://|(?<![\w.:/\\])/)[^\s""'<>?#]*)[?#][^\s""'<>]*",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    private static readonly Regex LogFileName = new(@"^app-(?<date>\d{8})\.log$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Entfernt Query und Fragment aus allen URLs im Text.</summary>
    public static string StripUrlQueries(string text) =>
        string.IsNullOrEmpty(text) ? text : UrlWithQuery.Replace(text, "${url}");

    /// <summary>
    /// Dateien, die löschbar sind (mehr als <paramref name="keepDays"/> Tage älter als <paramref name="todayUtc"/>).
    /// Nur Dateien nach dem Muster <c>app-yyyyMMdd.log</c> gelten; fremde Dateien bleiben unberührt.
    /// </summary>
    public static IReadOnlyList<string> SelectExpired(IEnumerable<string> fileNames, DateTime todayUtc, int keepDays = RetentionDays)
    {
        // Compared against the date in the file name, not the file's timestamp. With todayUtc
        // 2024-03-20 and keepDays 14, cutoff is 2024-03-06, so app-20240305.log is expired and
        // app-20240306.log is kept.
        var cutoff = todayUtc.Date.AddDays(-keepDays);
        var expired = new List<string>();
        foreach (var name in fileNames)
        {
            // The pattern is anchored, so names like app-20240101.log.bak or app-x.log never match
            // and are left alone.
            var match = LogFileName.Match(name);
            if (match.Success
                && DateTime.TryParseExact(match.Groups["date"].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                && day < cutoff)
            {
                expired.Add(name);
            }
        }

        return expired;
    }

    private static readonly object Gate = new();

    /// <summary>
    /// Returns the file path so callers can show it to the user; null means nothing was written,
    /// and callers must handle that.
    /// </summary>
    private static string? Append(string source, string body)
    {
        try
        {
            var dir = LogDirectory;
            Directory.CreateDirectory(dir);
            // Runs before the day's path is built, so the file about to be written is never among
            // the deleted ones.
            PruneOnce(dir);
            // The file name uses the UTC date, so the file rolls over at UTC midnight, not local
            // midnight.
            var path = Path.Combine(dir, $"app-{DateTime.UtcNow:yyyyMMdd}.log");
            var stamp = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture);
            var record = new StringBuilder()
                .Append(stamp).Append(" [")
                .Append(source).Append("] ")
                .Append(AppInfo.Version).AppendLine()
                .AppendLine(StripUrlQueries(body))
                .AppendLine()
                .ToString();
            // Mehrere Threads können gleichzeitig schreiben.
            lock (Gate) File.AppendAllText(path, record);
            return path;
        }
        catch
        {
            // Ein nicht schreibbares Log-Verzeichnis darf den Aufrufer nicht stören.
            return null;
        }
    }

    private static void PruneOnce(string dir)
    {
        // Exchange also claims the slot if pruning later fails, so a failing directory is not
        // scanned again on every write.
        if (Interlocked.Exchange(ref _pruned, 1) == 1)
        {
            return;
        }

        try
        {
            // The enumeration is only a rough filter; SelectExpired applies the exact name and
            // date check.
            foreach (var name in SelectExpired(Directory.EnumerateFiles(dir, "app-*.log").Select(Path.GetFileName)!, DateTime.UtcNow))
            {
                try { File.Delete(Path.Combine(dir, name)); }
                catch
                {
                    // Eine gesperrte Datei bleibt bis zum nächsten Aufräumen liegen.
                }
            }
        }
        catch
        {
            // Unlesbares Log-Verzeichnis soll nicht daran hindern, neue Zeilen zu schreiben.
        }
    }

    private static string ResolveLogDirectory()
    {
        if (AppPackage.IsPackaged)
        {
            // Packaged apps keep logs under the package's local cache folder; if that folder
            // cannot be resolved, the unpackaged location is used.
            try { return Path.Combine(Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path, "Local", "TELVOTIA", "logs"); }
            catch { }
        }

        return Path.Combine(LocalStoreFiles.AppDataDirectory, "logs");
    }
}
