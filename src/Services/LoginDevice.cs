namespace Telvotia.App.Services;

/// <summary>
/// Die zwei Gerätebezeichner, die beim Login mitgesendet werden.
/// </summary>
public sealed record LoginDevice(string? HardwareIdHash, string? InstallationId)
{
    /// <summary>Kein Bezeichner.</summary>
    public static readonly LoginDevice None = new(null, null);
}
