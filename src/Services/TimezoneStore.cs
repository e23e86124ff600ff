/*
 * Keeps one timezone id for this machine as UTF-8 text in timezone.txt under the given directory.
 * Loads and saves on an instance take the same one-slot semaphore, so a read never sees a save
 * that is only partly done.
 */
namespace Telvotia.App.Services;

/// <summary>
/// Remembers the user's timezone choice for this machine.
/// </summary>
public sealed class TimezoneStore
{
	private const string LogSource = "store-timezone";

	private readonly string _path;
	private readonly SemaphoreSlim _gate = new(1, 1);

	public TimezoneStore() : this(LocalStoreFiles.AppDataDirectory)
	{
	}

	internal TimezoneStore(string directory)
	{
		LocalStoreFiles.EnsureDirectory(directory, LogSource);
		_path = Path.Combine(directory, "timezone.txt");
	}

	/// <summary>The remembered timezone, or null for none or an unreadable file.</summary>
	public async Task<string?> LoadAsync(CancellationToken ct = default)
	{
		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			return await LocalStoreFiles.TryReadTrimmedTextAsync(_path, LogSource, ct)
				.ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	public async Task SaveAsync(string timeZoneId, CancellationToken ct = default)
	{
		// The wait ignores cancellation, so a save that has been called always waits for its turn.
		await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
		try
		{
			// Surrounding whitespace is trimmed from the id before it is written.
			await LocalStoreFiles.TryWriteAtomicAsync(
					_path, System.Text.Encoding.UTF8.GetBytes(timeZoneId.Trim()), LogSource)
				.ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}
}
