using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Telvotia.App.Services;

/// <summary>
/// Remembers the access + refresh pair for this user between launches.
/// <para>
/// Tokens are written through the same atomic write-then-swap as the rest of the local state
/// (<see cref="LocalStoreFiles"/>), so a crash mid-write or a full disk cannot truncate the file.
/// </para>
/// <para>
/// Concurrency: a session load/save/clear mutex plus the snapshot installed by a successful save
/// make every caller see either the old session or the complete new session, never a
/// half-persisted file.
/// </para>
/// </summary>
public sealed class SessionStore
{
	private const string LogSource = "store-session";
	private readonly string _path;
	private readonly string _pendingPath;
	private readonly SemaphoreSlim _gate = new(1, 1);
	/// <summary>
	/// Null means nothing has been loaded yet; a snapshot holding null Tokens means "known to have
	/// no session", so later loads skip the disk.
	/// </summary>
	private volatile SessionSnapshot? _snapshot;

	/// <summary>Raised when the saved session becomes invalid outside an explicit sign-out.</summary>
	public event Action? Cleared;

	public SessionStore() : this(LocalStoreFiles.AppDataDirectory)
	{
	}

	internal SessionStore(string directory)
	{
		LocalStoreFiles.EnsureDirectory(directory, LogSource);
		_path = Path.Combine(directory, "session.json");
		// Non-credential resume hint: kept apart from the tokens so reading it never touches the
		// protected blob.
		_pendingPath = Path.Combine(directory, "pending-checkout.txt");
	}

	/// <summary>Full path of the saved session file, for tooling that needs to inspect it.</summary>
	internal string SessionFilePath => _path;

	public async Task SaveAsync(AuthTokenResponse tokens, CancellationToken ct = default)
	{
		// Write under the non-cancellable gate: a cancelled maintenance write cannot release it
		// while leaving the disk and cache divergent.
		await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
		// Computed under the gate but raised after release, so a Cleared handler that calls back
		// into this store cannot deadlock on the gate.
		bool identityChanged;
		try
		{
			var previous = _snapshot?.Tokens;
			// A first save after launch, with no snapshot yet, never counts as an identity change,
			// even if the file on disk held another account.
			identityChanged = previous is not null && IsDifferentIdentity(previous, tokens);
			await SaveCoreAsync(tokens).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}

		if (identityChanged) RaiseCleared();
	}

	/// <summary>
	/// Compares only user and tenant; a refreshed token pair for the same user and tenant is not an
	/// identity change.
	/// </summary>
	internal static bool IsDifferentIdentity(AuthTokenResponse previous, AuthTokenResponse next) =>
		previous.UserId != next.UserId
		|| previous.TenantId != next.TenantId;

	/// <summary>The saved session, or null when there is none to restore.</summary>
	public async Task<AuthTokenResponse?> LoadAsync(CancellationToken ct = default)
	{
		// Lock-free fast path: the snapshot is only replaced whole, so a reader sees either the
		// old or the new session.
		var snapshot = _snapshot;
		if (snapshot is not null) return snapshot.Tokens;

		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			return await LoadCoreAsync(ct).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	public void Clear()
	{
		// Synchronous wait, so calling this from a thread that another gate holder needs in order
		// to finish would block.
		_gate.Wait();
		try
		{
			// An empty snapshot is installed rather than null, so the next load reports "no
			// session" without rereading a file that the delete may have failed to remove.
			_snapshot = new SessionSnapshot(null);
			LocalStoreFiles.TryDelete(_path, LogSource);
		}
		finally
		{
			_gate.Release();
		}
		RaiseCleared();
	}

	// One broken handler must not break the sign-out/session-clear path that invoked it.
	private void RaiseCleared()
	{
		try { Cleared?.Invoke(); }
		catch (Exception ex) { AppLog.Write(ex, LogSource); }
	}

	/// <summary>
	/// Keeps the cached display name in step with Settings changes made while signed in.
	/// No-ops when there is no cached session.
	/// </summary>
	public async Task UpdateDisplayNameAsync(string displayName, CancellationToken ct = default)
	{
		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			// Goes through LoadCoreAsync rather than LoadAsync, because LoadAsync would try to
			// take the gate this method already holds.
			var existing = await LoadCoreAsync(ct).ConfigureAwait(false);
			if (existing is null) return;

			await SaveCoreAsync(existing with { DisplayName = displayName }).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>
	/// Remembers a Checkout Session id so it can be resumed later. The id is an opaque handle
	/// and never a credential, so it is a plain file rather than a DPAPI blob (unlike the
	/// session tokens); still written atomically.
	/// </summary>
	public async Task SavePendingCheckoutSessionAsync(string sessionId, CancellationToken ct = default)
	{
		await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
		try
		{
			// A session id that is empty or only whitespace is written as an empty file.
			await LocalStoreFiles.TryWriteAtomicAsync(
					_pendingPath, Encoding.UTF8.GetBytes(sessionId.Trim()), LogSource)
				.ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>The pending Checkout Session id, or null when none is recorded.</summary>
	public async Task<string?> LoadPendingCheckoutSessionAsync(CancellationToken ct = default)
	{
		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			return await LocalStoreFiles.TryReadTrimmedTextAsync(_pendingPath, LogSource, ct)
				.ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	public async Task ClearPendingCheckoutSessionAsync(CancellationToken ct = default)
	{
		await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
		try
		{
			LocalStoreFiles.TryDelete(_pendingPath, LogSource);
		}
		finally
		{
			_gate.Release();
		}
	}

	private async Task SaveCoreAsync(AuthTokenResponse tokens)
	{
		// The cache is updated before the write, so callers see the new tokens even if the write
		// fails.
		_snapshot = new SessionSnapshot(tokens);
		await LocalStoreFiles.TryWriteAtomicAsync(_path, SessionFileCodec.Protect(tokens), LogSource)
			.ConfigureAwait(false);
	}

	private async Task<AuthTokenResponse?> LoadCoreAsync(CancellationToken ct)
	{
		var snapshot = _snapshot;
		if (snapshot is not null) return snapshot.Tokens;

		var bytes = await LocalStoreFiles.TryReadAllBytesAsync(_path, LogSource, ct)
			.ConfigureAwait(false);
		AuthTokenResponse? tokens = null;
		// A missing or empty file leaves tokens null, and the null snapshot is still cached below.
		if (bytes is { Length: > 0 })
		{
			tokens = SessionFileCodec.Read(bytes, out bool wasPlainJson);
			if (tokens is null)
			{
				// Unreadable — corrupted, or written by another Windows user / machine. Sign out
				// rather than trap the user in a loop they can never escape.
				AppLog.Info(LogSource, "Saved session could not be read (corrupt or from another Windows user); signed out.");
				LocalStoreFiles.TryDelete(_path, LogSource);
			}
			else if (wasPlainJson)
			{
				// Sessions written before DPAPI protection: re-save protected so a plain-text
				// copy of the tokens doesn't linger on disk.
				await LocalStoreFiles.TryWriteAtomicAsync(_path, SessionFileCodec.Protect(tokens), LogSource)
					.ConfigureAwait(false);
			}
		}

		// Caches a miss as well, so a corrupt or absent file is read at most once per launch until
		// the next save.
		_snapshot = new SessionSnapshot(tokens);
		return tokens;
	}

	private sealed record SessionSnapshot(AuthTokenResponse? Tokens);
}

/// <summary>
/// The on-disk form of a session. Kept apart from <see cref="SessionStore"/> so the reading rules
/// — notably that plain JSON written by an earlier build is still understood — can be exercised
/// without touching real tokens or a user's real file.
/// </summary>
internal static class SessionFileCodec
{
	// DPAPI entropy. Protects at rest against other Windows users.
	private static readonly byte[] Entropy = "TELVOTIA.App.session.v2"u8.ToArray();

	public static byte[] Protect(AuthTokenResponse tokens)
	{
		var json = JsonSerializer.SerializeToUtf8Bytes(tokens);
		return ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser);
	}

	/// <summary>
	/// Parses a session file. DPAPI is tried first and plain JSON accepted as a fallback;
	/// <paramref name="wasPlainJson"/> tells the caller to re-save it protected.
	/// </summary>
	/// <returns>Null when neither form parses — corrupted, truncated, or written by another user.</returns>
	public static AuthTokenResponse? Read(byte[] bytes, out bool wasPlainJson)
	{
		wasPlainJson = false;
		try
		{
			// DPAPI is tried first; a plain-JSON file fails to unprotect with
			// CryptographicException and then falls through to the JSON parse.
			return Deserialize(ProtectedData.Unprotect(bytes, Entropy, DataProtectionScope.CurrentUser));
		}
		catch (CryptographicException)
		{
		}

		var plain = Deserialize(bytes);
		// Set only when the parse succeeded, so an unreadable file never triggers a protected
		// re-save.
		wasPlainJson = plain is not null;
		return plain;
	}

	/// <summary>
	/// Null for anything that is not a usable session rather than letting the reader throw; a thrown
	/// exception would leave the file in place and fail the same way on every launch.
	/// </summary>
	/// <remarks>
	/// A leading UTF-8 BOM is skipped, because <see cref="JsonSerializer"/> refuses it under its
	/// standard settings.
	/// </remarks>
	private static AuthTokenResponse? Deserialize(byte[] utf8)
	{
		ReadOnlySpan<byte> text = utf8;
		// For example, bytes EF BB BF followed by '{' are parsed starting from the '{'.
		if (text.StartsWith(Encoding.UTF8.Preamble)) text = text[Encoding.UTF8.Preamble.Length..];
		try
		{
			var tokens = JsonSerializer.Deserialize<AuthTokenResponse>(text);
			// A session with no access or refresh token is treated as unusable; restoring it would
			// only fail the first API call.
			return tokens is not null
				&& !string.IsNullOrWhiteSpace(tokens.AccessToken)
				&& !string.IsNullOrWhiteSpace(tokens.RefreshToken)
				? tokens
				: null;
		}
		catch (Exception ex) when (ex is JsonException or ArgumentException
			or InvalidOperationException or NotSupportedException)
		{
			return null;
		}
	}
}
