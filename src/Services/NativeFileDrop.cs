using Telvotia.App.Models;

namespace Telvotia.App.Services;

public sealed record DroppedLocalFile(string Name, string ContentType, byte[] Bytes);

/// <summary>
/// Größengrenze für Anhänge.
/// </summary>
public static class UploadLimits
{
    public const int MaxFileMegabytes = 16;
    /// <summary>
    /// The long literals keep the multiplication in 64-bit: 16 × 1,048,576 = 16,777,216 bytes.
    /// </summary>
    public const long MaxFileBytes = MaxFileMegabytes * 1024L * 1024L;

    /// <summary>
    /// Leere Anhänge und solche über <see cref="MaxFileBytes"/> ergeben ein Problem, sonst null.
    /// </summary>
    public static DroppedFileProblem? Check(long sizeBytes)
    {
        // Zero and negative sizes both count as empty.
        if (sizeBytes <= 0)
        {
            return DroppedFileProblem.Empty;
        }

        // Exactly MaxFileBytes is still allowed; one byte more is too large.
        return sizeBytes > MaxFileBytes ? DroppedFileProblem.TooLarge : null;
    }
}
