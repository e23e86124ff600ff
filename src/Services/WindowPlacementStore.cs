using System.IO;
using System.Text.Json;

namespace Telvotia.App.Services;

/// <summary>
/// A remembered window placement: where the main window was the last time it closed.
/// </summary>
public sealed record SavedWindowPlacement(int X, int Y, int Width, int Height, bool Maximized)
{
    /// <summary>
    /// True when <see cref="Width"/>/<see cref="Height"/>/position all look like a real captured
    /// placement rather than a zeroed-out default or obviously corrupt on-disk content.
    /// </summary>
    public bool IsUsable =>
        Width > 0
        && Width < 32768
        && Height > 0
        && Height < 32768
        && Math.Abs((long)X) < 100_000
        && Math.Abs((long)Y) < 100_000;
}

/// <summary>
/// Persists the main window's last-known placement to <c>window.json</c> in the app's local data
/// directory, so a restart reopens in the same place/size.
/// </summary>
/// <remarks>
/// A missing file is an ordinary first run, not an error. Serialized with
/// <see cref="JsonSerializer"/>.
/// </remarks>
public sealed class WindowPlacementStore
{
    /// <summary>
    /// Passed to the LocalStoreFiles helpers with every read and write.
    /// </summary>
    private const string LogSource = "store-window";

    private readonly string _path;

    public WindowPlacementStore()
        : this(LocalStoreFiles.AppDataDirectory)
    {
    }

    /// <summary>
    /// Takes the directory directly so another location can be supplied; the file name is always
    /// window.json.
    /// </summary>
    internal WindowPlacementStore(string directory)
    {
        _path = Path.Combine(directory, "window.json");
    }

    /// <summary>
    /// This window's last-saved placement, or null when missing, unreadable,
    /// or obviously corrupt.
    /// </summary>
    public SavedWindowPlacement? Load()
    {
        var data = LocalStoreFiles.TryReadAllBytes(_path, LogSource);
        // An empty file is treated like a missing one; deserializing zero bytes would throw
        // instead of giving null.
        if (data is null || data.Length <= 0)
        {
            return null;
        }

        try
        {
            var saved = JsonSerializer.Deserialize<SavedWindowPlacement>(data);
            // A record missing fields deserializes with zeros, failing IsUsable, so a partial or
            // defaulted file yields null rather than a zero-sized window.
            return saved is { IsUsable: true } ? saved : null;
        }
        catch (JsonException)
        {
            // Corrupt file: ignored.
            return null;
        }
    }

    /// <summary>
    /// Atomically replaces the stored placement. Silently ignored when
    /// <see cref="SavedWindowPlacement.IsUsable"/> is false.
    /// </summary>
    public void Save(SavedWindowPlacement placement)
    {
        // Refusing unusable placements keeps the file from holding anything Load would reject,
        // such as a zero size captured while minimized.
        if (!placement.IsUsable) return;

        LocalStoreFiles.TryWriteAtomic(_path, JsonSerializer.SerializeToUtf8Bytes(placement), LogSource);
    }
}
