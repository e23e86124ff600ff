/*
 * Relays file-drop events to subscribers only while armed, using an interlocked flag so arming,
 * disarming and publishing can interleave across threads.
 */
namespace Telvotia.App.Services;

public sealed class FileDropService
{
    private int _armed;

    public bool IsArmed => Volatile.Read(ref _armed) == 1;
    public long MaxBytes => Interlocked.Read(ref _maxBytes);
    public event Action<DroppedLocalFile>? Dropped;
    public event Action<DroppedFileProblem>? Rejected;
    public event Action? DragEntered;
    public event Action? DragLeft;

    public void Arm(long maxBytes = UploadLimits.MaxFileBytes)
    {
        // A non-positive limit, such as 0 or -5, falls back to the default upload limit.
        Interlocked.Exchange(ref _maxBytes, maxBytes > 0 ? maxBytes : UploadLimits.MaxFileBytes);
        Interlocked.Exchange(ref _armed, 1);
    }

    public void Disarm()
    {
        // Exchange returns the prior state, so a repeated Disarm does not raise DragLeft again.
        if (Interlocked.Exchange(ref _armed, 0) == 1) DragLeft?.Invoke();
    }

    public bool TryPublish(DroppedLocalFile file)
    {
        // Empty files are refused and raise no event.
        if (!IsArmed || file.Bytes.Length == 0) return false;
        Dropped?.Invoke(file);
        return true;
    }

    public void PublishRejected(DroppedFileProblem problem)
    {
        if (IsArmed) Rejected?.Invoke(problem);
    }

    public void NotifyDragEntered()
    {
        if (IsArmed) DragEntered?.Invoke();
    }

    /// <summary>
    /// This is not gated on the armed flag, so it fires even while disarmed.
    /// </summary>
    public void NotifyDragLeft() => DragLeft?.Invoke();

    private long _maxBytes = UploadLimits.MaxFileBytes;
}
