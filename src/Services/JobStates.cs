/*
 * Defines string constants for job status values, plus helpers that map a status to a CSS badge
 * class and decide whether a job may be discarded. ComboOption pairs an id with a display name.
 */
namespace Telvotia.App.Services;

public sealed record ComboOption(string Id, string Name);

public static class JobStates
{
    public const string Uploaded = "uploaded";
    public const string Scanning = "scanning";
    public const string Priced = "priced";
    public const string Processing = "processing";
    public const string Completed = "completed";
    public const string Failed = "failed";

    public static readonly IReadOnlyList<string> All = [Uploaded, Scanning, Priced, Processing, Completed, Failed];

    /// <summary>
    /// An unrecognised status falls back to badge-uploaded, so "queued" gives badge-uploaded.
    /// </summary>
    public static string BadgeClass(string status) =>
        status is Uploaded or Scanning or Priced or Processing or Completed or Failed
            ? "badge-" + status
            : "badge-" + Uploaded;

    public static string DtcBadgeClass(string dtcStatus) =>
        dtcStatus == Processing ? "badge-processing" : "badge-scanning";

    /// <summary>
    /// Processing and Completed are the only listed statuses that cannot be discarded.
    /// </summary>
    public static bool CanDiscard(string status) =>
        status is Uploaded or Scanning or Priced or Failed;
}
