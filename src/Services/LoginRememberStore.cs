using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Telvotia.App.Services;

/// <summary>Email and password saved by "Remember me".</summary>
public sealed record RememberedLogin(string Email, string Password);

/// <summary>
/// Remembers the sign-in for the next launch: email and password only with "Remember me", and
/// DPAPI-protected like the session; the last email always, as plain text, to prefill the form.
/// </summary>
public sealed class LoginRememberStore
{
	private const string LogSource = "store-remember";

	private static readonly byte[] Entropy = "TELVOTIA.App.remember.v1"u8.ToArray();

	private readonly string _path;
	private readonly string _lastEmailPath;

	public LoginRememberStore() : this(LocalStoreFiles.AppDataDirectory)
	{
	}

	internal LoginRememberStore(string directory)
	{
		LocalStoreFiles.EnsureDirectory(directory, LogSource);
		_path = Path.Combine(directory, "remember.bin");
		_lastEmailPath = Path.Combine(directory, "last-email.txt");
	}

	public async Task SaveAsync(string email, string password)
	{
		var json = JsonSerializer.SerializeToUtf8Bytes(new RememberedLogin(email, password));
		await LocalStoreFiles.TryWriteAtomicAsync(
				_path, ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser), LogSource)
			.ConfigureAwait(false);
	}

	/// <summary>The remembered login, or null when none is saved or it cannot be read.</summary>
	public async Task<RememberedLogin?> LoadAsync(CancellationToken ct = default)
	{
		var bytes = await LocalStoreFiles.TryReadAllBytesAsync(_path, LogSource, ct).ConfigureAwait(false);
		if (bytes is not { Length: > 0 }) return null;
		try
		{
			return JsonSerializer.Deserialize<RememberedLogin>(
				ProtectedData.Unprotect(bytes, Entropy, DataProtectionScope.CurrentUser));
		}
		catch (Exception ex) when (ex is CryptographicException or JsonException)
		{
			// Unreadable (another Windows user, corrupt): forget it rather than fail every launch.
			AppLog.Write(ex, LogSource);
			LocalStoreFiles.TryDelete(_path, LogSource);
			return null;
		}
	}

	/// <summary>Forgets the remembered password; the last email stays.</summary>
	public void Clear() => LocalStoreFiles.TryDelete(_path, LogSource);

	public async Task SaveLastEmailAsync(string email) =>
		await LocalStoreFiles.TryWriteAtomicAsync(_lastEmailPath, Encoding.UTF8.GetBytes(email.Trim()), LogSource)
			.ConfigureAwait(false);

	public Task<string?> LoadLastEmailAsync(CancellationToken ct = default) =>
		LocalStoreFiles.TryReadTrimmedTextAsync(_lastEmailPath, LogSource, ct);
}
