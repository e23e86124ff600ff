namespace Telvotia.App.Services;

/// <summary>
/// Kennung der App gegenüber dem Server.
/// Das Format ist festgelegt: <c>TelvotiaApp/&lt;version&gt;</c>.
/// </summary>
public static class AppUserAgent
{
    /// <summary>Produktstamm der Kennung.</summary>
    public const string Product = "TelvotiaApp";

    /// <summary>
    /// Used for any version value that is rejected, so the identifier always keeps the form
    /// Product/version.
    /// </summary>
    public const string FallbackVersion = "1.0";

    /// <summary>Kennung mit bereinigter Version.</summary>
    public static string Build(string version) => Product + '/' + SanitizeVersion(version);

    /// <summary>
    /// Nur Buchstaben, Ziffern, '-' und '.' mit höchstens 32 Zeichen gehen durch;
    /// sonst gilt <see cref="FallbackVersion"/>.
    /// </summary>
    public static string SanitizeVersion(string? version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return FallbackVersion;
        }

        var v = version.Trim();
        // The character check keeps spaces, slashes and control characters out of the identifier.
        // Example: "2.1.0-beta" passes, while "2.1 (x)" becomes "1.0".
        if (v.Length > 32 || !v.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.'))
        {
            return FallbackVersion;
        }

        return v;
    }
}
