namespace Telvotia.App.Services;

/// <summary>
/// File helpers shared by the local stores. A missing file reads as null; any other IO failure is
/// logged under the caller's source and reads as null or writes as false. Nothing here throws,
/// except a cancellation the caller asked for.
/// </summary>
public static class LocalStoreFiles
{
    /// <summary>The app's folder under the user's local application data.</summary>
    public static string AppDataDirectory { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TELVOTIA");

    public static void EnsureDirectory(string directory, string source)
    {
        try { Directory.CreateDirectory(directory); }
        catch (Exception ex) { AppLog.Write(ex, source); }
    }

    public static byte[]? TryReadAllBytes(string path, string source)
    {
        try { return File.ReadAllBytes(path); }
        catch (Exception ex) { return Missing(ex, source); }
    }

    public static async Task<byte[]?> TryReadAllBytesAsync(string path, string source, CancellationToken ct = default)
    {
        try { return await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { return Missing(ex, source); }
    }

    /// <summary>The file's UTF-8 text, trimmed; null when missing, blank or unreadable.</summary>
    public static async Task<string?> TryReadTrimmedTextAsync(string path, string source, CancellationToken ct = default)
    {
        var bytes = await TryReadAllBytesAsync(path, source, ct).ConfigureAwait(false);
        var text = bytes is null ? null : System.Text.Encoding.UTF8.GetString(bytes).Trim();
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }

    /// <summary>
    /// Writes a temp file beside the target, then moves it over the target, so a crash or a full
    /// disk never leaves a half-written file.
    /// </summary>
    public static bool TryWriteAtomic(string path, byte[] bytes, string source)
    {
        var temp = TempPathFor(path);
        try
        {
            File.WriteAllBytes(temp, bytes);
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            return WriteFailed(ex, temp, source);
        }
    }

    public static async Task<bool> TryWriteAtomicAsync(string path, byte[] bytes, string source)
    {
        var temp = TempPathFor(path);
        try
        {
            await File.WriteAllBytesAsync(temp, bytes).ConfigureAwait(false);
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            return WriteFailed(ex, temp, source);
        }
    }

    /// <summary>Deletes the file; a missing one counts as deleted.</summary>
    public static bool TryDelete(string path, string source)
    {
        try
        {
            File.Delete(path);
            return true;
        }
        catch (Exception ex)
        {
            AppLog.Write(ex, source);
            return false;
        }
    }

    private static string TempPathFor(string path) => path + "." + Guid.NewGuid().ToString("N") + ".tmp";

    private static byte[]? Missing(Exception ex, string source)
    {
        if (ex is not (FileNotFoundException or DirectoryNotFoundException))
        {
            AppLog.Write(ex, source);
        }

        return null;
    }

    private static bool WriteFailed(Exception ex, string temp, string source)
    {
        AppLog.Write(ex, source);
        try { File.Delete(temp); }
        catch
        {
            // Ein liegengebliebenes Temp-File stört das Ziel nicht.
        }

        return false;
    }
}
