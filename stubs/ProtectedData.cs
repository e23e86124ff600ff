// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), which only works on
// Windows. Compiled into the library only when it is NOT built on Windows (see Telvotia.App.csproj);
// on Windows the real package is used. Blobs are AES-GCM under a per-user key file that this class
// creates with owner-only rights; the optional entropy is mixed into the key, as DPAPI does.
#pragma warning disable CA1416 // only compiled where it is not Windows

namespace System.Security.Cryptography;

internal enum DataProtectionScope
{
	CurrentUser,
}

internal static class ProtectedData
{
	private static readonly byte[] Magic = "TPD1"u8.ToArray();
	private const int NonceSize = 12;
	private const int TagSize = 16;
	private static readonly Lazy<byte[]> UserKey = new(LoadOrCreateUserKey);

	public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
	{
		var nonce = RandomNumberGenerator.GetBytes(NonceSize);
		var blob = new byte[Magic.Length + NonceSize + TagSize + userData.Length];
		Magic.CopyTo(blob, 0);
		nonce.CopyTo(blob, Magic.Length);
		using var aes = new AesGcm(DeriveKey(optionalEntropy), TagSize);
		aes.Encrypt(nonce, userData,
			blob.AsSpan(Magic.Length + NonceSize + TagSize),
			blob.AsSpan(Magic.Length + NonceSize, TagSize));
		return blob;
	}

	/// <summary>Throws <see cref="CryptographicException"/> for anything Protect did not write with this key and entropy.</summary>
	public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
	{
		if (encryptedData.Length < Magic.Length + NonceSize + TagSize || !encryptedData.AsSpan(0, Magic.Length).SequenceEqual(Magic))
		{
			throw new CryptographicException("The data was not protected by this user.");
		}

		var plain = new byte[encryptedData.Length - Magic.Length - NonceSize - TagSize];
		using var aes = new AesGcm(DeriveKey(optionalEntropy), TagSize);
		aes.Decrypt(
			encryptedData.AsSpan(Magic.Length, NonceSize),
			encryptedData.AsSpan(Magic.Length + NonceSize + TagSize),
			encryptedData.AsSpan(Magic.Length + NonceSize, TagSize),
			plain);
		return plain;
	}

	private static byte[] DeriveKey(byte[]? entropy) =>
		HKDF.DeriveKey(HashAlgorithmName.SHA256, UserKey.Value, 32, info: entropy ?? []);

	private static byte[] LoadOrCreateUserKey()
	{
		var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TELVOTIA-dpapi");
		var path = Path.Combine(dir, "user.key");
		if (File.Exists(path) && File.ReadAllBytes(path) is { Length: 32 } existing)
		{
			return existing;
		}

		Directory.CreateDirectory(dir, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		var key = RandomNumberGenerator.GetBytes(32);
		using (var file = new FileStream(path, new FileStreamOptions
		{
			Mode = FileMode.Create,
			Access = FileAccess.Write,
			UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
		}))
		{
			file.Write(key);
		}

		return key;
	}
}
