/*
 * Detects once, lazily, whether the process runs with a Windows package identity. Any exception
 * from Package.Current counts as unpackaged.
 */
using Windows.ApplicationModel;

namespace Telvotia.App.Services;

public static class AppPackage
{
    private static readonly Lazy<bool> Packaged = new(DetectPackaged);

    public static bool IsPackaged => Packaged.Value;

    private static bool DetectPackaged()
    {
        try { return Package.Current is not null; }
        catch
        {
            // Kein Paketkontext (unverpackter Lauf).
            return false;
        }
    }
}
