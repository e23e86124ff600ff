/*
 * Holds the time zone the shell dialogs use, stores it through TimezoneStore, and formats times in
 * it. The zone starts as UTC. EnsureInitializedAsync loads the stored id once. Reading Zone or
 * formatting before that call fixes UTC as a fallback and marks the zone initialized, which makes
 * a later EnsureInitializedAsync do nothing. ApplyLoginDefaultAsync and SetTimeZoneAsync overwrite
 * the zone in any case, save it where needed, and raise Changed. Blank or unknown ids resolve to
 * null.
 */
using System.Globalization;
using Windows.Storage;

namespace Telvotia.App.Services;

/// <summary>Gewählte Zeitzone für die nativen Shell-Dialoge.</summary>
public sealed class AppTime
{
    private readonly TimezoneStore _store;
    /// <summary>
    /// Once this is true, EnsureInitializedAsync no longer reads the store.
    /// </summary>
    private bool _initialized;
    private TimeZoneInfo _zone = TimeZoneInfo.Utc;

    public event Action? Changed;

    public AppTime(TimezoneStore store) => _store = store;

    /// <summary>
    /// Reads the field directly without the UTC fallback step, which gives the same UTC value
    /// before initialization.
    /// </summary>
    public string TimeZoneId => _zone.Id;

    public string TimeZoneLabel => FormatOptionLabel(_zone);

    public TimeZoneInfo Zone
    {
        get
        {
            EnsureFallbackInitialized();
            return _zone;
        }
    }

    /// <summary>Lokaldatum in der gewählten Zeitzone.</summary>
    public DateOnly Today => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, Zone).DateTime);

    /// <summary>Liest die gespeicherte Zeitzone; fehlt diese oder ist sie ungültig,
    /// wird UTC verwendet.</summary>
    public async Task EnsureInitializedAsync(CancellationToken ct = default)
    {
        if (_initialized)
        {
            return;
        }

        var stored = await _store.LoadAsync(ct);
        // An id the system cannot resolve is not saved back, so the store keeps the bad id.
        _zone = TryResolve(stored) ?? TimeZoneInfo.Utc;
        _initialized = true;
    }

    /// <summary>
    /// Beim Login: ohne gültige gespeicherte Zeitzone wird die des Systems übernommen und gespeichert.
    /// Bei gültiger gespeicherter Zeitzone bleibt die bestehende Auswahl erhalten.
    /// </summary>
    public async Task ApplyLoginDefaultAsync(CancellationToken ct = default)
    {
        var stored = await _store.LoadAsync(ct);
        // The stored id is read and resolved again here and applied, also over a UTC fallback
        // that formatting may already have set.
        if (stored is not null && TryResolve(stored) is { } storedZone)
        {
            _zone = storedZone;
            _initialized = true;
            Changed?.Invoke();
            return;
        }

        // Without a usable stored id, the system zone is used, or UTC if it cannot be resolved.
        _zone = TryDetectLocalTimeZone() ?? TimeZoneInfo.Utc;
        _initialized = true;

        // Saving makes the next login take the stored-id branch and keep this zone.
        await _store.SaveAsync(_zone.Id, ct);
        Changed?.Invoke();
    }

    /// <summary>Setzt die Zeitzone und speichert sie.</summary>
    public async Task SetTimeZoneAsync(string timeZoneId, CancellationToken ct = default)
    {
        // Unknown ids throw before any state changes, so the zone and the store stay as they were.
        var resolved = TryResolve(timeZoneId) ?? throw new InvalidOperationException("Unknown time zone.");

        _zone = resolved;
        _initialized = true;

        await _store.SaveAsync(resolved.Id, ct);
        Changed?.Invoke();
    }

    /// <summary>Alle Systemzeitzonen für Dropdowns.</summary>
    public IReadOnlyList<TimeZoneOption> GetOptions()
    {
        // Sorted by standard offset and then by display name. Daylight saving time is not
        // considered.
        return TimeZoneInfo.GetSystemTimeZones()
            .OrderBy(tz => tz.BaseUtcOffset)
            .ThenBy(tz => tz.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Select(tz => new TimeZoneOption(tz.Id, FormatOptionLabel(tz)))
            .ToList();
    }

    public string FormatDateTime(DateTimeOffset value)
    {
        EnsureFallbackInitialized();
        // The value is converted to UTC first, then to the chosen zone, so the offset it came with
        // does not change the result.
        return TimeZoneInfo.ConvertTime(value.ToUniversalTime(), _zone)
            .ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }

    public string FormatGeneral(DateTimeOffset value)
    {
        EnsureFallbackInitialized();
        return TimeZoneInfo.ConvertTime(value.ToUniversalTime(), _zone)
            .ToString("g", CultureInfo.CurrentCulture);
    }

    private void EnsureFallbackInitialized()
    {
        if (!_initialized)
        {
            _zone = TimeZoneInfo.Utc;
            _initialized = true;
        }
    }

    private static TimeZoneInfo? TryDetectLocalTimeZone()
    {
        try
        {
            var os = TimeZoneInfo.Local;
            // The local zone is looked up again by its id in the system list, so an id that is not
            // found gives null.
            return string.IsNullOrWhiteSpace(os.Id) ? null : TimeZoneInfo.FindSystemTimeZoneById(os.Id);
        }
        catch (TimeZoneNotFoundException)
        {
            return null;
        }
        catch (InvalidTimeZoneException)
        {
            return null;
        }
        catch
        {
            return null;
        }
    }

    private static TimeZoneInfo? TryResolve(string? timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return null;
        }

        try
        {
            // Surrounding whitespace in stored or passed ids is trimmed.
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId.Trim());
        }
        catch (TimeZoneNotFoundException)
        {
            return null;
        }
        catch (InvalidTimeZoneException)
        {
            return null;
        }
    }

    /// <summary>Dropdown-Label: (UTC±hh:mm) Anzeigename.</summary>
    private static string FormatOptionLabel(TimeZoneInfo tz)
    {
        var offset = tz.BaseUtcOffset;
        // Example: an offset of -03:30 gives "-", and Duration gives 03:30, so the label is
        // "(UTC-03:30) " followed by the display name.
        var sign = offset >= TimeSpan.Zero ? "+" : "-";
        var abs = offset.Duration();
        return $"(UTC{sign}{abs.Hours:00}:{abs.Minutes:00}) {tz.DisplayName}";
    }
}

/// <summary>Eintrag fürs Zeitzonen-Dropdown (Zeitzonen-ID + Anzeigelabel).</summary>
public sealed record TimeZoneOption(string Id, string Label);
