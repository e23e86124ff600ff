/*
 * Keeps one installation record in installation.json, created with a fresh GUID on first use and
 * cached in memory afterwards. Every public call passes through one semaphore, and the Core
 * methods assume that gate is already held. Callers receive and hand in clones, so their edits
 * never reach the cache. Acquisition data merges first-write-wins: a field already set is never
 * overwritten.
 */
using System.IO;
using System.Text.Json;

namespace Telvotia.App.Services;

public sealed class InstallationStore
{
    private const string LogSource = "store-installation";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
    };

    private readonly string _path;
    /// <summary>
    /// This gate guards both _current and the file, and it must be held around every Core call.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// This stays null until the first load, create or save, and is reused from then on, so the
    /// file is read at most once per instance.
    /// </summary>
    private InstallationRecord? _current;

    public InstallationStore()
        : this(LocalStoreFiles.AppDataDirectory)
    {
    }

    internal InstallationStore(string directory)
    {
        LocalStoreFiles.EnsureDirectory(directory, LogSource);
        _path = Path.Combine(directory, "installation.json");
    }

    public async Task<InstallationRecord> GetOrCreateAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var record = await GetOrCreateCoreAsync(ct).ConfigureAwait(false);
            return record.Clone();
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SaveAsync(InstallationRecord record, CancellationToken ct = default)
    {
        // The wait ignores ct, so cancellation cannot abandon a save once it has been requested.
        await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            await SaveCoreAsync(record.Clone()).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task MergeAcquisitionAsync(AcquisitionRecord acquisition, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The merge edits a copy, and SaveCoreAsync then makes that copy the new cache.
            var record = (await GetOrCreateCoreAsync(ct).ConfigureAwait(false)).Clone();

            if (!string.IsNullOrWhiteSpace(acquisition.LandingPage))
                record.AcquisitionLandingPage ??= acquisition.LandingPage.Trim();
            record.AcquisitionSource ??= NullIfEmpty(acquisition.Source);
            record.AcquisitionMedium ??= NullIfEmpty(acquisition.Medium);
            record.AcquisitionCampaign ??= NullIfEmpty(acquisition.Campaign);
            record.AcquisitionReferrer ??= NullIfEmpty(acquisition.Referrer);
            record.MarketingSessionId ??= NullIfEmpty(acquisition.MarketingSessionId);
            // Only the first merge sets this timestamp. For example, if the first merge had no
            // Source, a later merge can still fill Source but keeps the first timestamp.
            record.AcquisitionCapturedAtUtc ??= DateTimeOffset.UtcNow;

            await SaveCoreAsync(record).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<InstallationRecord> GetOrCreateCoreAsync(CancellationToken ct)
    {
        // Later calls return the cached instance directly, which is why the public methods clone
        // before handing it out.
        if (_current is not null) return _current;

        var read = await LocalStoreFiles.TryReadAllBytesAsync(_path, LogSource, ct).ConfigureAwait(false);
        if (read is { Length: > 0 })
        {
            try
            {
                var loaded = JsonSerializer.Deserialize<InstallationRecord>(read);
                // A record whose InstallationId does not parse as a GUID is treated like a missing
                // file and replaced by a newly created record.
                if (loaded is not null && Guid.TryParse(loaded.InstallationId, out _))
                {
                    _current = loaded;
                    return loaded;
                }
            }
            catch (JsonException ex)
            {
                AppLog.Write(ex, LogSource);
            }
        }

        var created = new InstallationRecord
        {
            InstallationId = Guid.NewGuid().ToString("D"),
            CreatedAtUtc = DateTimeOffset.UtcNow,
        };

        // When the read returned null although the file exists, the new ID is kept only in memory
        // for this process instead of being written over that file.
        if (read is null && File.Exists(_path))
        {
            _current = created;
            return created;
        }

        await SaveCoreAsync(created).ConfigureAwait(false);
        return created;
    }

    private async Task SaveCoreAsync(InstallationRecord record)
    {
        // The cache is set before the write, so later calls in this process see this record
        // whatever the write's outcome.
        _current = record;
        var payload = JsonSerializer.SerializeToUtf8Bytes(record, JsonOptions);
        await LocalStoreFiles.TryWriteAtomicAsync(_path, payload, LogSource).ConfigureAwait(false);
    }

    /// <summary>
    /// Blank values become null so that ??= leaves the field free for a later merge, for example "
    /// " maps to null and " ads " maps to "ads".
    /// </summary>
    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

public sealed class InstallationRecord
{
    public string InstallationId { get; set; } = "";
    public DateTimeOffset CreatedAtUtc { get; set; }
    public string? AcquisitionLandingPage { get; set; }
    public string? AcquisitionSource { get; set; }
    public string? AcquisitionMedium { get; set; }
    public string? AcquisitionCampaign { get; set; }
    public string? AcquisitionReferrer { get; set; }
    public string? MarketingSessionId { get; set; }
    public DateTimeOffset? AcquisitionCapturedAtUtc { get; set; }

    /// <summary>
    /// This is a shallow copy. Every property is a string or a value type, so the copy shares no
    /// mutable state with the original.
    /// </summary>
    internal InstallationRecord Clone() => (InstallationRecord)MemberwiseClone();
}

public sealed class AcquisitionRecord
{
    public string? LandingPage { get; set; }
    public string? Source { get; set; }
    public string? Medium { get; set; }
    public string? Campaign { get; set; }
    public string? Referrer { get; set; }
    public string? MarketingSessionId { get; set; }
}
